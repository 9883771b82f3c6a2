/*
 * Pairs a name with an id; items print and sort by their name alone, culture-sensitively.
 */
using System;
namespace Ixlerex.Verbot5 {
  internal class SynonymItem : IComparable {
    public string name;
    public string id;
    public override string ToString() {
      return name;
    }
    public int CompareTo(object other) {
      SynonymItem o = (SynonymItem) other;
      return this.name.CompareTo(o.name);
    }

  }
}
