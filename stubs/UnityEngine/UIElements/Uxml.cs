// Stands in for the UXML factory declarations (UxmlFactory/UxmlTraits). Nothing here reads UXML.
namespace UnityEngine.UIElements
{
    public class UxmlTraits { }

    public class UxmlFactory<TCreatedType, TTraits> where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new() { }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new() { }
}
