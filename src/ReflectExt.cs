/*
 * Extension wrapper returning Type.IsValueType for the given type.
 */
using System;

public static class ReflectExt
{
  public static bool IsValueType( this Type type )
  {
    return type.IsValueType;
  }
}
