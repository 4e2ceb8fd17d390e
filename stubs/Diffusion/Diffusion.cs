// Stand-in for the Diffusion native share plugin component: it only holds the object that would receive its events.
using UnityEngine;

public class Diffusion : MonoBehaviour
{
    public GameObject eventReceiver;
}
