/*
 * Empty base class between DIYObject and the data classes such as asset and avatar data; it adds
 * no members.
 */
using UnityEngine;

namespace DIYAvatar
{
    public class DIYBaseData : DIYObject
    {

    }
}
