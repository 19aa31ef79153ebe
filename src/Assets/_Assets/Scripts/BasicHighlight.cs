/*
 * Shows and hides a separate highlightObject to highlight this object, and gives interface callers
 * its GameObject.
 */
using UnityEngine;

public class BasicHighlight : MonoBehaviour, IGetHighlighted
{
    public GameObject highlightObject;
    
    public void HighlightOn()
    {
        highlightObject.SetActive(true);
    }

    public void HighlightOff()
    {
        highlightObject.SetActive(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
