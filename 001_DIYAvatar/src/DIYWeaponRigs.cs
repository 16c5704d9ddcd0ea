/*
 * Defines a component type with no members of its own.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UniHumanoid;

namespace DIYAvatar
{
	public class DIYWeaponRigs : MonoBehaviour
	{
		
	}
}
