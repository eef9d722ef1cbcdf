/*
 * Unity property attribute that stores a type in propType for its field.
 */
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
   public System.Type propType;
   public BitMaskAttribute(System.Type aType)
   {
      propType = aType;
   }
}
