/// <summary>
/// Anzeige-Info zu einem Binding (Ergebnis von ControlManager.GetBindingInfo).
/// </summary>
public struct BindingInfo
{
    public string bindingDisplay; // z.B. "R" oder "Right Button"
}
