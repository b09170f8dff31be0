/*
 * Small shared contracts for boxed access, tap and trigger interaction, serialization IDs as a
 * string or a char, UI item factories, unlock and reveal state, and plant intercepts. Because the
 * global INotifyPropertyChanged and PropertyChangedEventHandler are members of the global
 * namespace, they take precedence over the System.ComponentModel types of the same names.
 * PropertyChangedEventArgs still comes from System.ComponentModel.
 */
using UnityEngine;
using System.ComponentModel;


public interface IBoxed {
    object BoxedValue { get; }
}
public interface IBoxed<T> : IBoxed {
    T Value { get; }
}
public interface INotifyPropertyChanged {
    event PropertyChangedEventHandler PropertyChanged;
}
public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);
public interface ITapInteractable {
    bool TapTrigger(Vector3 pos);
}
public interface IInteractable {
    void Trigger();
}
public interface INotifyRevealed {
    void NotifyRevealed();
}
public interface ISerializedItem {
    string FileId { get; }
}
public interface ISerializedItemChar {
    char FileId { get; }
}
public interface ISerializedItemNotable {
    bool IsNotable { get; }
}
public interface IUIItem<UIItem, ItemT> where UIItem : MonoBehaviour {
    ItemT Item { get; }
    UIItem Create();
    void Initialise(ItemT item);
}
public interface IUnlockable {
    /// <summary>
    /// Each mark call takes the IUnlockable that caused it.
    /// </summary>
    void MarkUnlockable(IUnlockable source);
    void MarkRevealed(IUnlockable source);
    bool IsUnlockable { get; }
    bool IsRevealed { get; }
    bool IsUnlocked { get; }
}
public interface IInteractionValid {
    bool IsInteractionValid { get; }
}
public interface IPlantIntercept {
    /// <summary>
    /// Validate checks a point, and Process acts on a plant.
    /// </summary>
    bool Validate(PointH pnt);
    void Process(Plant plant);
}
