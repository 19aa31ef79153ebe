using UnityEngine;

// Something that shows it is looked at: the interaction modes switch it on while the crosshair rests on it, off when it leaves
public interface IGetHighlighted
{
    void HighlightOn();
    void HighlightOff();
    GameObject GetGameObject();
}
