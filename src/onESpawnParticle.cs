using UnityEngine;

//For particles specifically for a 'misc' object that will be disabled when dropped but still act as a usable
public class onESpawnParticle : MonoBehaviour
{
    private bool active;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Only the local player's own collider enables emission, so other players entering the trigger
    /// do not.
    /// </summary>
    void OnTriggerEnter(Collider e){
        if(e.gameObject == TTStayinAlive.LocalPlayerInstance){
            active = true;
        }
    }

    void OnTriggerExit(Collider e){
        if(e.gameObject == TTStayinAlive.LocalPlayerInstance){
            active = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        //Place whatever particle emit controls within this IF statement
        if(active && Input.GetKeyDown(KeyCode.E)){
            // Each E press while the local player is inside emits 20 particles with default
            // parameters; needs a ParticleSystem on this object.
            GetComponent<ParticleSystem>().Emit(new ParticleSystem.EmitParams(), 20);
        }
    }
}
