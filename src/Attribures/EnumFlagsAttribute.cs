/*
 * Marks a serialized field with a PropertyAttribute that carries no data.
 */
using UnityEngine;

namespace Scripts.Attribures
{
    public class EnumFlagsAttribute : PropertyAttribute
    {
        public EnumFlagsAttribute()
        {
        }
    }
}
