/*
 * Presents a generic enumerator over string-keyed JsonData pairs through the non-generic
 * IDictionaryEnumerator interface. MoveNext and Reset pass straight through, and each accessor
 * reads the wrapped enumerator's current pair when called.
 */
using System.Collections;
using System.Collections.Generic;

internal class OrderedDictionaryEnumerator : IEnumerator, IDictionaryEnumerator {

  IEnumerator<KeyValuePair<string, JsonData>> list_enumerator;

  public OrderedDictionaryEnumerator (IEnumerator<KeyValuePair<string, JsonData>> enumerator)
  {
    list_enumerator = enumerator;
  }

  public object Current {
    // Each read boxes a fresh DictionaryEntry built from the current pair.
    get { return Entry; }
  }

  public DictionaryEntry Entry {
    get {
      var item = list_enumerator.Current;
      return new DictionaryEntry(item.Key, item.Value);
    }
  }

  public object Key {
    get { return list_enumerator.Current.Key; }
  }

  public object Value {
    get { return list_enumerator.Current.Value; }
  }

  public bool MoveNext ()
  { return list_enumerator.MoveNext(); }

  public void Reset ()
  { list_enumerator.Reset(); }
}
