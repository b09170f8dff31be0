/*
 * Holds values and lists that raise change events, and passes reads to
 * DependencyWatch.NotifyDependency along with a property name. Observable<T> wraps one value and
 * fires OnChanging with the old value, then OnChanged, then PropertyChanged("Value").
 * ObservableList<T> sends each change through a pair of splice notices, OnSplicing before the
 * backing list changes and OnSpliced after, each with (start, deleted, added). Item-level events
 * such as OnAdding and OnRemoving fire before the splice notice. PropertyModel gives subclasses
 * get and set helpers that report reads and raise PropertyChanged only when the stored value
 * really changes.
 */
using UnityEngine;
using System.ComponentModel;
using System.Linq;

public class Observable<T> : INotifyPropertyChanged , IBoxed<T> {
    T _value;
    public Observable() {}
    public Observable(T value) {
        _value = value;
    }
    public event System.Action<T> OnChanging;
    public event System.Action<T> OnChanged;
    public T Value {
        get {
            // Every read through Value is reported as "Value", including reads through the
            // implicit conversion, BoxedValue and ToString.
            DependencyWatch.NotifyDependency(this, "Value");
            return _value;
        }
        set {
            // The events fire on every assignment, even when the new value equals the old one.
            if (OnChanging != null)
                OnChanging(_value);
            _value = value;
            if (OnChanged != null)
                OnChanged(_value);
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("Value"));
        }
    }
    public object BoxedValue {
        get { return Value; }
    }
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Compares against _value directly, so no dependency is recorded. A null store equals only
    /// null. When other is itself an IBoxed&lt;T&gt;, its Value is compared instead.
    /// </summary>
    public bool Equals(T other) {
        if (_value == null) {
            if (other == null)
                return true;
        } else {
            if (other is IBoxed<T>)
                return _value.Equals(((IBoxed<T>)other).Value);
            else if (other != null)
                return _value.Equals(other);
        }
        return false;
    }
    /// <summary>
    /// These operators compare against a T, not against another Observable, and they call o.Equals,
    /// so o must not be null.
    /// </summary>
    public static bool operator==(Observable<T> o, T other) {
        return o.Equals(other);
    }
    public static bool operator!=(Observable<T> o, T other) {
        return !o.Equals(other);
    }
    public static implicit operator T(Observable<T> o) {
        return o.Value;
    }
    public override bool Equals(object obj) {
        return (obj is Observable<T>) && (Observable<T>)obj == this;
    }
    /// <summary>
    /// Uses the base object hash, so the hash does not follow the wrapped value.
    /// </summary>
    public override int GetHashCode() {
        return base.GetHashCode();
    }
    public override string ToString() {
        return Value != null ? Value.ToString() : "null";
    }
}
/// <summary>
/// start is the first affected index, deleted is the number of items removed there and added is the
/// number inserted. For example, Clear on three items reports (0, 3, 0).
/// </summary>
public delegate void SpliceCallback(IObservableList container, int start, int deleted, int added);
public interface IObservableList : System.Collections.IEnumerable {
    int Count { get; }
    object At(int index);
    event SpliceCallback OnSplicing;
    event SpliceCallback OnSpliced;
}
[System.Serializable]
public class ObservableList<T> : System.Collections.Generic.IList<T>, IObservableList, INotifyPropertyChanged {
    [SerializeField]
    System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
    public event System.Action<ObservableList<T>, T> OnAdding;
    public event System.Action<ObservableList<T>, T> OnRemoving;
    public event System.Action<ObservableList<T>, T> OnRemovingOrClearing;
    public event System.Action<ObservableList<T>> OnClearing;
    public event SpliceCallback OnSplicing;
    public event SpliceCallback OnSpliced;
    public int Count {
        get {
            DependencyWatch.NotifyDependency(this, "Count");
            return list.Count;
        }
    }
    public bool IsReadOnly {
        get {
            return false;
        }
    }
    public int IndexOf(T item) {
        return list.IndexOf(item);
    }
    public void Add(T item) {
        Insert(list.Count, item, false);
    }
    public void Insert(int index, T item) {
        Insert(index, item, true);
    }
    /// <summary>
    /// OnAdding and OnSplicing handlers run before the insert and may change the list. With
    /// requireOrder set, a count change by that point is logged as an error. Add passes false, so
    /// an append skips this check.
    /// </summary>
    void Insert(int index, T item, bool requireOrder) {
        int ocount = list.Count;
        if (OnAdding != null)
            OnAdding(this, item);
        NotifySplicing(index, 0, 1);
        if (requireOrder && ocount != list.Count)
            Debug.LogError("Index changed prior to insertion of " + item);
        list.Insert(index, item);
        NotifySpliced(index, 0, 1);
    }
    /// <summary>
    /// Replaces length items at index with items, where null means none. For example, Splice(2, 1,
    /// [a, b], …) on five items notifies (2, 1, 2) and leaves six. Only OnAdding fires per item,
    /// and the removed items raise no per-item event.
    /// </summary>
    public void Splice(int index, int length, System.Collections.Generic.IList<T> items, bool requireOrder) {
        int ocount = list.Count;
        int c = (items == null ? 0 : items.Count);
        for (int i = 0; i < c; i++)
            if (OnAdding != null)
                OnAdding(this, items[i]);
        NotifySplicing(index, length, c);
        if (requireOrder && ocount != list.Count)
            Debug.LogError("Index changed prior to insertion");
        if (length > 0)
            list.RemoveRange(index, length);
        if (c > 0)
            list.InsertRange(index, items);
        NotifySpliced(index, length, c);
    }
    public bool Remove(T item) {
        int index = list.IndexOf(item);
        if (index >= 0) {
            RemoveAt(index);
            return true;
        } else {
            return false;
        }
    }
    /// <summary>
    /// Looks up the item first, so an index out of range throws before any event fires.
    /// </summary>
    public void RemoveAt(int index) {
        T item = list[index];
        if (OnRemoving != null)
            OnRemoving(this, item);
        if (OnRemovingOrClearing != null)
            OnRemovingOrClearing(this, item);
        NotifySplicing(index, 1, 0);
        list.RemoveAt(index);
        NotifySpliced(index, 1, 0);
    }
    /// <summary>
    /// Raises OnClearing once instead of OnRemoving, then OnRemovingOrClearing for each item, then
    /// one splice that covers the whole old length.
    /// </summary>
    public void Clear() {
        if (OnClearing != null)
            OnClearing(this);
        if (OnRemovingOrClearing != null) {
            for (int i = 0; i < list.Count; ++i) {
                OnRemovingOrClearing(this, list[i]);
            }
        }
        int l = list.Count;
        NotifySplicing(0, l, 0);
        list.Clear();
        NotifySpliced(0, l, 0);
    }
    public T this[int index] {
        get {
            return list[index];
        }
        set {
            if (OnRemoving != null)
                OnRemoving(this, list[index]);
            if (OnRemovingOrClearing != null)
                OnRemovingOrClearing(this, list[index]);
            if (OnAdding != null)
                OnAdding(this, value);
            // Assigning through the indexer is a one-for-one splice, so Count is not announced.
            NotifySplicing(index, 1, 1);
            list[index] = value;
            NotifySpliced(index, 1, 1);
        }
    }
    public object At(int index) {
        return this[index];
    }
    public bool Contains(T item) {
        return list.Contains(item);
    }
    public void CopyTo(T[] array, int arrayIndex) {
        list.CopyTo(array, arrayIndex);
    }
    public System.Collections.Generic.IEnumerator<T> GetEnumerator() {
        return list.GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return list.GetEnumerator();
    }
    public override string ToString() {
        return "[" + string.Join(", ", list.Select(i=>i.ToString()).ToArray()) + "]";
    }
    void NotifySplicing(int start, int deleted, int added) {
        if (OnSplicing != null)
            OnSplicing(this, start, deleted, added);
    }
    void NotifySpliced(int start, int deleted, int added) {
        if (OnSpliced != null)
            OnSpliced(this, start, deleted, added);
        // Raises PropertyChanged("Count") only when the length changed. A replace (1, 1) or an
        // empty splice stays silent.
        if (deleted != added)
            NotifyPropertyChanged("Count");
    }
    public T[] ToArray() {
        return list.ToArray();
    }
    
    public event PropertyChangedEventHandler PropertyChanged;
	public void NotifyPropertyChanged(string propertyName) {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}
}
public class PropertyModel : INotifyPropertyChanged {
    public event PropertyChangedEventHandler PropertyChanged;
    protected T GetProperty<T>(string name, ref T variable) {
        DependencyWatch.NotifyDependency(this, name);
        return variable;
    }
    protected void SetProperty<T>(string name, ref T variable, T value) {
        if (ChangeProperty(ref variable, value))
            NotifyPropertyChanged(name);
    }
    protected void NotifyPropertyChanged(string name) {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(name));
    }
    /// <summary>
    /// Returns false and leaves variable untouched when both are null or Equals holds. For example,
    /// setting 5 over 5 raises nothing through SetProperty.
    /// </summary>
    public bool ChangeProperty<T>(ref T variable, T value) {
        if (variable == null) {
            if (value == null)
                return false;
        } else {
            if (variable.Equals(value))
                return false;
        }

        variable = value;
        return true;
    }
}
