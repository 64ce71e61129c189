/*
 * Pairs a new file path with a list of RecordOperateModel entries.
 */
namespace ValdeTec.Model;

public class ChangeRecordOperateRespon
{
    public string NewFilePath { get; set; }
    public List<RecordOperateModel> RecordOperateModels { get; set; }
}
