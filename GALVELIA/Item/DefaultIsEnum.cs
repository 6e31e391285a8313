/*
 * Three-state flag separating an unspecified default from explicit true or false.
 */
namespace GALVELIA.Item
{
    public enum DefaultIsEnum
    {
        IsNotSpecified,
        IsTrue,
        IsFalse
    }
}
