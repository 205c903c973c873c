/*
 * A theory over the app's XAML views: each embedded .xaml resource whose x:Class names a type
 * other than App, with a generated InitializeComponent, becomes one case. A case first loads
 * App.xaml into a shared Application, then builds the view with its shortest constructor. It
 * checks the XAML text against the live object: each x:Name must be in the view's name scope and
 * in the generated private field of that name, each {Binding} on a named element must be set, and
 * the view's tree must hold at least as many bound elements as the XAML declares.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Xunit;

namespace Lorvevo.Tests;

/// <summary>Every view of the app that has a .xaml opens (its XAML loads with App.xaml's resources), with its
/// named elements in the generated fields and the bindings its XAML declares.</summary>
public class XamlViewsTests
{
    /// <summary>
    /// The XAML 2009 namespace, where x:Class and x:Name are read from.
    /// </summary>
    static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly Assembly AppAssembly = typeof(App).Assembly;
    /// <summary>
    /// Locks the check and the creation in EnsureAppResources, so a single Application becomes
    /// Current.
    /// </summary>
    static readonly object Gate = new();

    /// <summary>
    /// Each resource is parsed here to read its x:Class. The GeneratedCode check keeps only types
    /// whose InitializeComponent is source-generated, and OrderBy gives the cases a stable order.
    /// </summary>
    public static IEnumerable<object[]> Views() =>
        AppAssembly.GetManifestResourceNames()
            .Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
            .Select(n => (string)Xaml(n).Root.Attribute(X + "Class"))
            .Where(c => AppAssembly.GetType(c) is { } t && t != typeof(App)
                        && t.GetMethod("InitializeComponent", BindingFlags.NonPublic | BindingFlags.Instance)?.GetCustomAttribute<GeneratedCodeAttribute>() != null)
            .OrderBy(c => c)
            .Select(c => new object[] { c });

    [Theory]
    [MemberData(nameof(Views))]
    public void View_opens_with_its_named_elements_and_bindings(string className)
    {
        EnsureAppResources();
        var type = AppAssembly.GetType(className);
        // The constructor with the fewest parameters is used; each parameter gets its default
        // value if it has one, otherwise null.
        var ctor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
        var view = (BindableObject)ctor.Invoke(ctor.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());

        var root = XamlOf(className).Root;
        var scope = NameScope.GetNameScope(view);
        Assert.NotNull(scope);
        var declared = root.Descendants().Where(e => !Skipped(e)).ToList();
        foreach (var e in declared.Where(e => e.Attribute(X + "Name") != null))
        {
            var name = e.Attribute(X + "Name").Value;
            var element = scope.FindByName(name);
            Assert.True(element != null, $"{className}: x:Name {name} is not in the name scope");
            // The generated private field must hold the same instance the scope returns; a missing
            // field gives null and fails.
            Assert.Same(element, type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(view));
            // Attribute names with a dot, such as Grid.Row, are attached properties and are
            // skipped. PropertyOf throws if the type has no bindable property by that name.
            foreach (var a in e.Attributes().Where(a => a.Value.StartsWith("{Binding") && !a.Name.LocalName.Contains('.')))
                Assert.True(((BindableObject)element).GetBinding(PropertyOf(element.GetType(), a.Name.LocalName)) != null,
                    $"{className}: {name}.{a.Name.LocalName} has no binding");
        }

        // Property elements such as Grid.RowDefinitions and Setter are left out. The live count
        // only has to reach this number, so extra bound objects in the tree do not fail the test.
        int expected = declared.Count(e => !e.Name.LocalName.Contains('.') && e.Name.LocalName != "Setter"
                                           && e.Attributes().Any(a => a.Value.StartsWith("{Binding") && !a.Name.LocalName.Contains('.')));
        int found = Tree(view).Count(o => BindablePropertiesOf(o.GetType()).Any(p => o.GetBinding(p) != null));
        Assert.True(found >= expected, $"{className}: {found} elements with bindings, its XAML declares {expected}");
    }

    static void EnsureAppResources()
    {
        lock (Gate)
        {
            // Later cases reuse the Application set by the first.
            if (Application.Current != null)
                return;
            var app = new Application();
            Application.Current = app;
            // A plain Application receives App.xaml's content, so resources resolve without App's
            // own constructor running.
            app.LoadFromXaml(typeof(App));
        }
    }

    /// <summary>Elements the loader does not build for this view: inside templates, and iOS-only OnPlatform branches.</summary>
    static bool Skipped(XElement e) => e.Ancestors().Any(a => a.Name.LocalName is "DataTemplate" or "Style" or "ResourceDictionary"
                                                          || a.Name.LocalName == "On" && !((string)a.Attribute("Platform") ?? "").Contains("Android"));

    static IEnumerable<BindableObject> Tree(object o)
    {
        if (o is not BindableObject b)
            yield break;
        yield return b;
        // Only these properties are followed; children reached any other way are not counted.
        foreach (var name in new[] { "Content", "Children", "View", "FormattedText", "Spans", "GestureRecognizers", "Behaviors", "RowDefinitions", "ColumnDefinitions" })
        {
            var value = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(o);
            // Collections are walked item by item but a string is not. A missing property gives
            // null, which the recursion drops.
            var items = value is System.Collections.IEnumerable list and not string ? list.Cast<object>() : new[] { value };
            foreach (var item in items.ToList())
                foreach (var d in Tree(item))
                    yield return d;
        }
    }

    /// <summary>
    /// FlattenHierarchy adds public static fields inherited from base types, so a control also gets
    /// its base classes' bindable properties.
    /// </summary>
    static IEnumerable<BindableProperty> BindablePropertiesOf(Type type) =>
        type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
            .Where(f => f.FieldType == typeof(BindableProperty)).Select(f => (BindableProperty)f.GetValue(null));

    static BindableProperty PropertyOf(Type type, string name) =>
        BindablePropertiesOf(type).First(p => p.PropertyName == name);

    /// <summary>
    /// Parses the resources in turn until one's x:Class equals the name; First throws if none
    /// match.
    /// </summary>
    static XDocument XamlOf(string className) =>
        Xaml(AppAssembly.GetManifestResourceNames().First(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)
                                                               && (string)Xaml(n).Root.Attribute(X + "Class") == className));

    static XDocument Xaml(string resource)
    {
        using var stream = AppAssembly.GetManifestResourceStream(resource);
        return XDocument.Load(stream);
    }
}
