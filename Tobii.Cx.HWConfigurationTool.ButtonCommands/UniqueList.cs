/*
 * List that skips duplicate items on Add and AddRange; calls made through a List<T> reference
 * bypass this.
 */
using System.Collections.Generic;

namespace Tobii.Cx.HWConfigurationTool.ButtonCommands
{
  public class UniqueList<T> : List<T>
  {
    public new void Add(T item)
    {
      if(!Contains(item))
      {
        base.Add(item);
      }
    }

    public new void AddRange(IEnumerable<T> items)
    {
      foreach (var item in items)
      {
        Add(item);
      }
    }
  }
}
