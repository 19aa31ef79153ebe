// Stand-in for UnityEngine.Splines.SplineContainer and SplineExtrude: components that keep their spline.
namespace UnityEngine.Splines
{
    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] Spline m_Spline = new Spline();

        public Spline Spline { get => m_Spline; set => m_Spline = value; }
    }

    // Meshes its container's spline in the editor and at runtime; nothing is drawn here.
    public class SplineExtrude : MonoBehaviour
    {
    }
}
