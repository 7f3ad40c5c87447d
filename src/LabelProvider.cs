/// <summary>
/// Supplies a fixed label string, returning the same constant on every call.
/// </summary>
internal class LabelProvider
{
    public string GetLabel()
    {
        return "8";
    }
}
