/*
 * Declares two empty MonoBehaviour components with no fields or logic.
 */
using UnityEngine;

public class DeliveryDropoffPointScript : MonoBehaviour
{
}

public class DeliveryPickupPointScript : MonoBehaviour
{
}
