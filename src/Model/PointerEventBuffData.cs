
/*
 * Describes one buffered pointer event: a mask, start and end coordinates, timing and wait
 * options, and a record-operation type with string parameters. As a struct, each copy shares the
 * Parameter array.
 */
namespace ValdeTec.Model;

public struct PointerEventBuffData
{
    public PointerEventType mask { get; set; }

    public float x { get; set; }

    public float y { get; set; }

    public float endx { get; set; }

    public float endy { get; set; }

    public bool isEventRandom { get; set; }

    public DateTime ExNow { get; set; }

    public int waitRandon { get; set; }

    public bool isMustWait { get; set; }

    public bool isOrderEvent { get; set; }

    public RecordOperateType RecordOperateType { get; set; }
    public string[] Parameter { get; set; }
}
