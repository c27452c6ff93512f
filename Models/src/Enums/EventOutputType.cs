/*
 * Two kinds of event output, an array of strings or numeric.
 */
namespace Models.Enums
{
    public enum EventOutputType
    {
        stringarray = 0,
        numeric = 1
    }
}
