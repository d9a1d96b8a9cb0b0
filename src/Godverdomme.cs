/*
 * Declares a component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Godverdomme : MonoBehaviour
{
}
