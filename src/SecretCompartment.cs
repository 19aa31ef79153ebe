/*
 * A deconstructable single-item prop for the SecretCompartment prototype whose primary action is
 * always enabled under one fixed label.
 */
using UnityEngine;

public class SecretCompartment : DeconstructableSingleItemBehavior
{
    public SecretCompartment() : base(PropPrototypeId.SecretCompartment) { }

    public override void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text          = "Open Secret Compartment";
        errorMessage  = "";
        actionEnabled = true;
    }
}
