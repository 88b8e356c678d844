// What a page event action waits for, by the "type" name it has in the book.
public class PageEventActionType
{
    /// <summary>
    /// Types are compared by Value, as IsStar does. Each factory call makes a new instance, so two
    /// results never share a reference.
    /// </summary>
    public string Value;

    public PageEventActionType(string _Value)
    {
        Value = _Value;
    }

    /// <summary>
    /// Auto is what PageEventAction falls back to when its data names no type.
    /// </summary>
    public static PageEventActionType Auto()
    {
        return new PageEventActionType("auto");
    }

    public static PageEventActionType Touchzone()
    {
        return new PageEventActionType("touchzone");
    }

    public static PageEventActionType Touch()
    {
        return new PageEventActionType("touch");
    }

    public static PageEventActionType Click()
    {
        return new PageEventActionType("click");
    }

    public static PageEventActionType Touchtext()
    {
        return new PageEventActionType("touchtext");
    }

    public static PageEventActionType Leftswipe()
    {
        return new PageEventActionType("leftswipe");
    }
}
