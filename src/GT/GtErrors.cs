namespace GT
{
    public class GtErrors
    {
    }
}
