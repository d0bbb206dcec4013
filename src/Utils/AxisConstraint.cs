using System;
namespace Scripts.Utils
{
// Flags for the axis constraint
[Flags]
enum AxisConstraint
{
    None = 0,
    /// <summary>
    /// Bits start at 1 &lt;&lt; 1, so bit zero stays unused. Flags combine with |, for example X |
    /// Z is 10.
    /// </summary>
    X = 1 << 1, Y = 1 << 2, Z = 1 << 3, W = 1 << 4,
}
}
