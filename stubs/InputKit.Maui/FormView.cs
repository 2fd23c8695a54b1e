// Stand-in for the InputKit.Maui library's FormView (no registry here serves it): a layout that
// keeps its submit buttons enabled only while every field in it passes its validations.
using InputKit.Shared.Validations;

namespace InputKit.Shared.Controls;

public class FormView : VerticalStackLayout
{
    public static readonly BindableProperty IsSubmitButtonProperty =
        BindableProperty.CreateAttached("IsSubmitButton", typeof(bool), typeof(FormView), false);

    public static bool GetIsSubmitButton(BindableObject view) => (bool)view.GetValue(IsSubmitButtonProperty);

    public static void SetIsSubmitButton(BindableObject view, bool value) => view.SetValue(IsSubmitButtonProperty, value);

    public FormView()
    {
        DescendantAdded += (_, e) =>
        {
            if (e.Element is IValidatable)
                e.Element.PropertyChanged += (_, _) => UpdateSubmitButtons();
            UpdateSubmitButtons();
        };
    }

    private void UpdateSubmitButtons()
    {
        var descendants = this.GetVisualTreeDescendants();
        var isValid = descendants.OfType<IValidatable>().All(field => field.IsValid);
        foreach (var button in descendants.OfType<VisualElement>().Where(GetIsSubmitButton))
            button.IsEnabled = isValid;
    }
}
