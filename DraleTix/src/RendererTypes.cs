/*
 * Video renderer choices, numbered 0 to 2 in declared order.
 */
namespace DraleTix
{
    public enum RendererTypes
    {
        VMR7,
        VMR9,
        EVR
    }
}
