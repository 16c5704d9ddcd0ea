/*
 * Empty root class of the DIY types; it declares no members.
 */
using UnityEngine;

namespace DIYAvatar
{
    public class DIYObject
    {

    }
}
