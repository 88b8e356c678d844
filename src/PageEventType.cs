// What a page event does, by the "type" name it has in the book.
public class PageEventType
{
    public string Value;

    public PageEventType(string _Value)
    {
        Value = _Value;
    }

    public static PageEventType Text()
    {
        return new PageEventType("text");
    }

    public static PageEventType Nextpage()
    {
        return new PageEventType("nextpage");
    }

    public static PageEventType Fx()
    {
        return new PageEventType("fx");
    }
}
