/*
 * Pairs a name with a phone string, and holds no logic.
 */
namespace ValdeTec.Model;

public class BooksModel
{
    public string name { get; set; }
    public string phone { get; set; }
}
