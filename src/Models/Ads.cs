/*
 * Shapes the JSON of the banner-ad response: a list of items, each pairing an image with a url.
 */
using System.Collections.Generic;

namespace ValdeTec.Models
{
    /// <summary>
    /// 横幅广告接口 /web/ads 的返回
    /// </summary>
    public class Ads
    {
        public List<AdsItem> ads { get; set; }
    }

    public class AdsItem
    {
        public string img { get; set; }
        public string url { get; set; }
    }
}
