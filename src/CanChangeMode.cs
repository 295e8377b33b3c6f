/*
 * Empty marker component with no fields or behaviour of its own.
 */
using DM;
using SLMA;
using UnityEngine;

public class CanChangeMode : MonoBehaviour
{
}
