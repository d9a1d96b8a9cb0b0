/*
 * While the local player stays in this trigger, it is moved to the same relative spot at
 * destination, and its camera yaw and model turn 90 degrees about the vertical axis.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{ 
	public Transform destination;	
    

	void OnTriggerStay(Collider c)
	{
		if (c.gameObject == TTStayinAlive.LocalPlayerInstance) {
			c.transform.position = destination.transform.TransformPoint(
				transform.InverseTransformPoint(c.transform.position));

			TTPlayerLogic playerLogic = c.gameObject.GetComponent<TTPlayerLogic>();
			playerLogic.cameraYaw.rotation *= Quaternion.AngleAxis(90, Vector3.up);
			playerLogic.modelTransform.rotation *= Quaternion.AngleAxis(90, Vector3.up);
		}
	}

	

	void Update ()
	{
	}

}
