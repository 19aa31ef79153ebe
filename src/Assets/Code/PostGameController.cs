/*
 * Fetches the sibling PostGameScreen in Start, sets it up once, then calls doUpdate on it every
 * frame.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class PostGameController : MonoBehaviour
{
    private PostGameScreen screen;

    private void Start()
    {
        screen = GetComponent<PostGameScreen>();
        screen.Setup();
    }

    // Update is called once per frame
    void Update()
    {
        screen.doUpdate();
    }
}
