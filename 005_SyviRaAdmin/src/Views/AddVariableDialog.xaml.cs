/*
 * Collects a new variable's fields in a modal dialog and exposes them as read-only properties once
 * Add succeeds. The properties keep their defaults unless validation passes. DialogResult true
 * tells the caller the values are ready to read.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace SyviRa.Admin.Views;

public partial class AddVariableDialog : Window
{
    public AddVariableDialog()
    {
        InitializeComponent();
    }

    public string VariableName { get; private set; } = string.Empty;
    public string VariableLabel { get; private set; } = string.Empty;
    public int VariableType { get; private set; }
    public string? VariableDefaultValue { get; private set; }
    public string? VariableExpression { get; private set; }
    public bool VariableIsRequired { get; private set; }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        var name = TxtName.Text.Trim();
        if (string.IsNullOrEmpty(name))
        {
            ShowError("El nombre es obligatorio.");
            return;
        }

        // Identifier rule: "total_1" and "_x" pass, while "1total" and "my-var" fail.
        if (!Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
        {
            ShowError("El nombre sólo puede contener letras, números y '_', y no puede empezar por número.");
            return;
        }

        VariableName         = name;
        // A blank label falls back to the name.
        VariableLabel        = string.IsNullOrWhiteSpace(TxtLabel.Text) ? name : TxtLabel.Text.Trim();
        // The type is the combo box index, so the item order defines the numeric values; it is -1
        // when nothing is selected.
        VariableType         = CmbType.SelectedIndex;
        VariableDefaultValue = string.IsNullOrWhiteSpace(TxtDefault.Text) ? null : TxtDefault.Text.Trim();
        VariableExpression   = string.IsNullOrWhiteSpace(TxtExpression.Text) ? null : TxtExpression.Text.Trim();
        // An indeterminate checkbox counts as not required.
        VariableIsRequired   = ChkRequired.IsChecked ?? false;

        DialogResult = true;
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void ShowError(string msg)
    {
        TxtError.Text       = msg;
        TxtError.Visibility = System.Windows.Visibility.Visible;
    }
}
