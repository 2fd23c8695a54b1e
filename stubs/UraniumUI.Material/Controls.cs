// Stand-in for the UraniumUI.Material library's controls (no registry here serves it): a text
// field that holds, edits and validates its text, its password show/hide button, and a data grid
// that makes one row per item and one cell per column.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using InputKit.Shared.Validations;

[assembly: XmlnsDefinition("http://schemas.enisn-projects.io/dotnet/maui/uraniumui/material", "UraniumUI.Material.Controls")]

namespace UraniumUI.Material.Controls;

/// <summary>
/// This stub's text field is an Entry itself, whereas UraniumUI's TextField is a layout that wraps
/// an inner Entry.
/// </summary>
public class TextField : Entry, IValidatable
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(TextField), string.Empty);

    public TextField()
    {
        Attachments.CollectionChanged += (_, e) =>
        {
            foreach (View attachment in e.NewItems ?? Array.Empty<View>())
                attachment.Parent = this;
        };
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// AllowClear and Icon are only stored in this stub, whereas UraniumUI's text field shows a
    /// clear button and an icon for them.
    /// </summary>
    public bool AllowClear { get; set; }

    public ImageSource? Icon { get; set; }

    public IList<IValidation> Validations { get; } = new List<IValidation>();

    public ObservableCollection<View> Attachments { get; } = new();

    public bool IsValid => Validations.All(validation => validation.Validate(Text));
}

public class TextFieldPasswordShowHideAttachment : Button
{
    public TextFieldPasswordShowHideAttachment()
    {
        Clicked += (_, _) =>
        {
            if (Parent is TextField field)
                field.IsPassword = !field.IsPassword;
        };
    }
}

public class DataGridColumn : BindableObject
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(DataGridColumn), string.Empty);

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public BindingBase? ValueBinding { get; set; }

    public DataTemplate? CellItemTemplate { get; set; }
}

public class DataGrid : VerticalStackLayout
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataGrid), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var grid = (DataGrid)bindable;
                if (oldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= grid.OnItemsChanged;
                if (newValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += grid.OnItemsChanged;
                grid.Render();
            });

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public IList<DataGridColumn> Columns { get; } = new List<DataGridColumn>();

    private void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Render();

    private void Render()
    {
        Children.Clear();
        Children.Add(Row(Columns.Select(column =>
        {
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(DataGridColumn.Title), source: column));
            return (View)header;
        })));
        foreach (var item in ItemsSource ?? Array.Empty<object>())
            Children.Add(Row(Columns.Select(column => Cell(column, item))));
    }

    private static HorizontalStackLayout Row(IEnumerable<View> cells)
    {
        var row = new HorizontalStackLayout();
        foreach (var cell in cells)
            row.Children.Add(cell);
        return row;
    }

    private static View Cell(DataGridColumn column, object item)
    {
        var cell = column.CellItemTemplate?.CreateContent() as View ?? new Label();
        if (column.ValueBinding is Binding binding)
            cell.SetBinding(Label.TextProperty, new Binding(binding.Path));
        cell.BindingContext = item;
        return cell;
    }
}
