/*
 * Turns a TextMesh toward the player camera each frame and scales its font size with camera
 * distance and field of view so the text keeps a steady size on screen; setText skips assignments
 * of text that has not changed.
 */
using UnityEngine;

public class PlayerText : MonoBehaviour
{
    public TextMesh textMesh;
    private int originalFontSize;

    void Start()
    {
        // Captured once as the base that Update multiplies, so the scaling never builds on its own
        // output.
        originalFontSize = textMesh.fontSize;
    }

    void Update()
    {
        Camera cam = PiperMain.p.game.playerObject.characterCamera;
        transform.rotation = Quaternion.LookRotation( transform.position - cam.transform.position);
        float cameraZ = Vector3.Distance(cam.transform.position, transform.position);
        float screenHeightOfUnitAtZ = 2f * cameraZ * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float unitPerPixel = 10.0f / Screen.height * screenHeightOfUnitAtZ * 10.0f;
        textMesh.fontSize = Mathf.RoundToInt(originalFontSize * unitPerPixel);
    }

    private string lastText;

    public void setText(string text) {
        if (text == lastText) {
            return;
        }
        textMesh.text = text;
        lastText = text;
    }
}
