/*
 * A recommended command entry: a name paired with its content string.
 */
namespace ValdeTec.Api.Model
{
    /// <summary>
    /// 推荐的指令
    /// </summary>
    public class RecommendAdbItem
    {
        public string name { get; set; }
        public string content { get; set; }
    }

    
}
