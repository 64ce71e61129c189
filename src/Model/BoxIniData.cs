/*
 * Holds a flat set of box settings: contact and network fields, global switch values, and four
 * groups of twenty numbered slots each (Shutdown, Power, usb and otg), followed by device and
 * serial ids. Every member is a string except Port, which is an int. Values such as AutoStartOtg
 * or OnAll are therefore text, and nothing here checks or converts them.
 */
namespace ValdeTec.Model;

public class BoxIniData
{
    public string boxname { get; set; }
    public string mail { get; set; }
    public string phone { get; set; }
    public string AutoStartOtg { get; set; }
    public string IP { get; set; }
    public string Range { get; set; }
    public int Port { get; set; }
    public string OnAll { get; set; }
    public string ShutdownAll { get; set; }
    public string Allotg { get; set; }
    public string Allusb { get; set; }
    /// <summary>
    /// Slots are separate properties named 1 through 20 rather than an array, so code that reaches
    /// slot n must name it directly, for example Shutdown7. A twenty-first slot would need a new
    /// property in each of the four groups.
    /// </summary>
    public string Shutdown1 { get; set; }
    public string Shutdown2 { get; set; }
    public string Shutdown3 { get; set; }
    public string Shutdown4 { get; set; }
    public string Shutdown5 { get; set; }
    public string Shutdown6 { get; set; }
    public string Shutdown7 { get; set; }
    public string Shutdown8 { get; set; }
    public string Shutdown9 { get; set; }
    public string Shutdown10 { get; set; }
    public string Shutdown11 { get; set; }
    public string Shutdown12 { get; set; }
    public string Shutdown13 { get; set; }
    public string Shutdown14 { get; set; }
    public string Shutdown15 { get; set; }
    public string Shutdown16 { get; set; }
    public string Shutdown17 { get; set; }
    public string Shutdown18 { get; set; }
    public string Shutdown19 { get; set; }
    public string Shutdown20 { get; set; }
    /// <summary>
    /// The Power group follows the same 1–20 numbering as Shutdown, so index n in one group lines
    /// up with index n in the others.
    /// </summary>
    public string Power1 { get; set; }
    public string Power2 { get; set; }
    public string Power3 { get; set; }
    public string Power4 { get; set; }
    public string Power5 { get; set; }
    public string Power6 { get; set; }
    public string Power7 { get; set; }
    public string Power8 { get; set; }
    public string Power9 { get; set; }
    public string Power10 { get; set; }
    public string Power11 { get; set; }
    public string Power12 { get; set; }
    public string Power13 { get; set; }
    public string Power14 { get; set; }
    public string Power15 { get; set; }
    public string Power16 { get; set; }
    public string Power17 { get; set; }
    public string Power18 { get; set; }
    public string Power19 { get; set; }
    public string Power20 { get; set; }
    /// <summary>
    /// The lowercase usb and otg prefixes are part of the property names, so anything that matches
    /// these names by text must use the same casing.
    /// </summary>
    public string usb1 { get; set; }
    public string usb2 { get; set; }
    public string usb3 { get; set; }
    public string usb4 { get; set; }
    public string usb5 { get; set; }
    public string usb6 { get; set; }
    public string usb7 { get; set; }
    public string usb8 { get; set; }
    public string usb9 { get; set; }
    public string usb10 { get; set; }
    public string usb11 { get; set; }
    public string usb12 { get; set; }
    public string usb13 { get; set; }
    public string usb14 { get; set; }
    public string usb15 { get; set; }
    public string usb16 { get; set; }
    public string usb17 { get; set; }
    public string usb18 { get; set; }
    public string usb19 { get; set; }
    public string usb20 { get; set; }
    public string otg1 { get; set; }
    public string otg2 { get; set; }
    public string otg3 { get; set; }
    public string otg4 { get; set; }
    public string otg5 { get; set; }
    public string otg6 { get; set; }
    public string otg7 { get; set; }
    public string otg8 { get; set; }
    public string otg9 { get; set; }
    public string otg10 { get; set; }
    public string otg11 { get; set; }
    public string otg12 { get; set; }
    public string otg13 { get; set; }
    public string otg14 { get; set; }
    public string otg15 { get; set; }
    public string otg16 { get; set; }
    public string otg17 { get; set; }
    public string otg18 { get; set; }
    public string otg19 { get; set; }
    public string otg20 { get; set; }

    /// <summary>
    /// These ids sit apart from the numbered groups and describe a single device rather than one
    /// slot.
    /// </summary>
    public string deviceId { get; set; }
    public string serial { get; set; }

    public string otgSerial { get; set; }


}
