/*
 * Defines four notice shapes, each with an int id. RcsMessageNotice and WhatsAppMessageNotice
 * report success with an error text, and WhatsAppMessageNotice adds an int code.
 * CommonJSNoticeMessageNotice carries a type, a word and errorMsg. TiktoMessageNotice holds only a
 * string count.
 */
namespace ValdeTec.Model;

public class TiktoMessageNotice
{
    public string count { get; set; }

    public int id { get; set; }
}

public class CommonJSNoticeMessageNotice
{
    public string type { get; set; }

    public string word { get; set; }
    public bool success { get; set; }
    public string errorMsg { get; set; }
    public int id { get; set; }
}

public class RcsMessageNotice
{
    public string phone { get; set; }

    public bool success { get; set; }

    public string error { get; set; }
    public int id { get; set; }
}

public class WhatsAppMessageNotice
{
    public int code { get; set; }
    public string phone { get; set; }

    public bool success { get; set; }

    public string error { get; set; }
    public int id { get; set; }
}
