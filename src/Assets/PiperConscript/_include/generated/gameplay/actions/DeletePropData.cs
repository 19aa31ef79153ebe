// Remove a prop without refund (a broken pipe gives Obtainium).
public struct DeletePropData {
    public PropNetworkIdentifier prop;

    public static implicit operator InputAction(DeletePropData d) => new InputAction { type = InputActionType.DeleteProp, data = { deleteProp = d } };
}
