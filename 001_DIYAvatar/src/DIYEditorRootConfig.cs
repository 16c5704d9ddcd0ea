/*
 * Holds role settings and part configs; GetPartCfg returns the first config matching a type,
 * otherwise a fresh one with just that type.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UniHumanoid;

namespace DIYAvatar
{
	public class DIYEditorRootConfig : MonoBehaviour
	{
		public DIYRoleCfg roleCfg;
		public DIYPartCfg[] partCfgs;

		public DIYPartCfg GetPartCfg(DIYPartType partType)
		{
			for (int i = 0; i < partCfgs.Length; i++)
			{
				if (partType == partCfgs[i].type)
				{
					return partCfgs[i];
				}
			}
			return new DIYPartCfg() { type = partType };
		}
	}
}
