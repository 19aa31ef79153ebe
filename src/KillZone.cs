using UnityEngine;


// Invisible zone that respawns the player on entry
public class KillZone : MonoBehaviour
{
     void OnTriggerEnter(Collider other)
 {
     // Colliders without a FirstPersonController are ignored.
     FirstPersonController controller = other.GetComponent<FirstPersonController>();

     if (controller == null)
         return;

     controller.Respawn();
 }
}
