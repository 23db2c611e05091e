/*
 * Declares the delegate shapes for XAML type metadata: creating instances, parsing from strings,
 * adding to collections and dictionaries, boxing, static setup, and getting or setting members.
 */
namespace TalbeRia.ControlPanel.TalbeRia_ControlPanel_XamlTypeInfo;

internal delegate object Activator();
internal delegate object CreateFromStringMethod(string args);
internal delegate void AddToCollection(object instance, object item);
internal delegate void AddToDictionary(object instance, object key, object item);
internal delegate object BoxInstanceMethod(object instance);
internal delegate void StaticInitializer();
internal delegate object? Getter(object instance);
internal delegate void Setter(object instance, object? value);
