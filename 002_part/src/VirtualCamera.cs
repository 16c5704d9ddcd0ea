/*
 * Singleton that switches Cinemachine virtual camera objects on and off. Two Inspector-assigned
 * cameras are keyed by VirtualCameraType, and every child object is keyed by its name for
 * parameter tuning. StackShow and StackHide keep a stack of typed cameras so that hiding the top
 * one shows the one beneath again. The remaining methods get or set a typed camera's LookAt and
 * Follow targets.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using UnityEngine.UI;

[Serializable]
public class VirtualCamera : MonoBehaviour
{
	public enum VirtualCameraType
	{
		None,
		New,
		Edit,
	}
	/// <summary>
	/// Order in which typed cameras were shown, with the latest on top.
	/// </summary>
	Stack<VirtualCameraType> m_camStack = new Stack<VirtualCameraType>();
	[SerializeField]
	GameObject m_VCNew; 
	[SerializeField]
	GameObject m_VCEdit;

	Dictionary<VirtualCameraType, GameObject> m_VCDic= new Dictionary<VirtualCameraType, GameObject>();
	//摄像机调参时的字典
	Dictionary<string, GameObject> vcDic = new Dictionary<string, GameObject>();
	static VirtualCamera m_Instance;
	public static VirtualCamera Instance			{ get { return m_Instance; } }

	void Awake()
	{
		// The last instance to wake becomes Instance. Adding two children with the same name
		// throws and stops Awake.
		m_Instance = this;
		m_VCDic.Add(VirtualCameraType.New, m_VCNew);
		m_VCDic.Add(VirtualCameraType.Edit, m_VCEdit);

		var childCount = transform.childCount;
		for (int i = 0; i < childCount; i++)
		{
			var virtualCamera = transform.GetChild(i).gameObject;
			vcDic.Add(virtualCamera.name, virtualCamera);
		}
	}
	
	/// <summary>
	/// 调参相关
	/// </summary>
	public GameObject ShowVirtualCamera(string vcName, bool bShow)
	{
		if (!vcDic.ContainsKey(vcName))
		{
			LogSDK.Log.warning("doesn't contain camera:" + vcName);
			return null;
		}

		GameObject currentCamOb;
		// Showing a named camera first deactivates every other child; hiding affects only the
		// named one.
		if (bShow)
		{
			foreach (var _vc in vcDic)
			{
				if (_vc.Key != vcName)
				{
					_vc.Value.SetActive(false);
				}
			}
		}
		currentCamOb = vcDic[vcName];
		if (currentCamOb != null)
		{
			// Turning it off first means showing an already active camera still goes through a
			// disable and enable.
			currentCamOb.SetActive(false);
			currentCamOb.SetActive(bShow);
		}
		return currentCamOb;
	}

	public void StackShow(VirtualCameraType t)
	{
		if (t == VirtualCameraType.None)
			return;

		// A type may be pushed more than once, and each push needs its own StackHide. The camera
		// below is not hidden, so both stay active.
		m_camStack.Push(t);
		ShowVirtualCamera(t, true);
	}
	public void StackHide(VirtualCameraType t)
	{
		if (t == VirtualCameraType.None)
			return;

		// Only the current top may be hidden; any other type is logged and ignored, leaving the
		// stack unchanged.
		if (m_camStack.Count == 0 || m_camStack.Peek() != t)
		{
			LogSDK.Log.warning($"{nameof(StackHide)} invalid parameter {Enum.GetName(typeof(VirtualCameraType), t)}, currentStakckList: {string.Join<VirtualCameraType>(",", m_camStack.ToList())}");
			return;
		}
		VirtualCameraType cam = m_camStack.Pop();
		// Example: after showing New then Edit, hiding Edit deactivates Edit and shows New again.
		ShowVirtualCamera(cam, false);
		if(m_camStack.Count > 0)
		{
			VirtualCameraType stackTop = m_camStack.Peek();
			ShowVirtualCamera(stackTop, true);
		}
	}

	public GameObject ShowVirtualCamera(VirtualCameraType type, bool bShow)
	{
		string func = nameof(ShowVirtualCamera);

		// Awake registers New and Edit, so only None is missing here; a registered entry may still
		// be null when its Inspector field is empty.
		if (!m_VCDic.ContainsKey(type))
		{
			LogSDK.Log.warning(func + " doesn't contain camera: " + Enum.GetName(typeof(VirtualCameraType), type));
			return null;
		}

		GameObject currentCamOb = m_VCDic[type];
		if (currentCamOb != null)
		{
			currentCamOb.SetActive(false);
			currentCamOb.SetActive(bShow);
		}
		return currentCamOb;
	}

	public GameObject GetVirtualCamera(VirtualCameraType type)
	{
		if (!m_VCDic.ContainsKey(type))
		{
			return null;
		}
		return m_VCDic[type];
	}

	/// <summary>
	/// 设置摄像头会看向的物体
	/// </summary>
	public void SetVirtualCameraLookAtTarget(VirtualCameraType type, Transform target)
	{
		if (!m_VCDic.ContainsKey(type))
		{
			return;
		}
		var _go = m_VCDic[type];
		if(_go != null)
		{
			// Does nothing when the type, its object or its CinemachineVirtualCamera component is
			// missing; the getters return null in those cases.
			var _virtualCam = _go.GetComponent<CinemachineVirtualCamera>();
			if(_virtualCam != null)
			{
				_virtualCam.LookAt = target;
			}
		}
	}

	public Transform GetVirtualCameraLookAtTarget(VirtualCameraType type)
	{
		if (!m_VCDic.ContainsKey(type))
		{
			return null;
		}
		var _go = m_VCDic[type];
		if (_go != null)
		{
			var _virtualCam = _go.GetComponent<CinemachineVirtualCamera>();
			if (_virtualCam != null)
			{
				return _virtualCam.LookAt;
			}
		}
		return null;
	}

	/// <summary>
	/// 设置摄像头追踪的物体
	/// </summary>
	public void SetVirtualCameraFollowTarget(VirtualCameraType type, Transform target)
	{
		if (!m_VCDic.ContainsKey(type))
		{
			return;
		}
		var _go = m_VCDic[type];
		if (_go != null)
		{
			var _virtualCam = _go.GetComponent<CinemachineVirtualCamera>();
			if (_virtualCam != null)
			{
				_virtualCam.Follow = target;
			}
		}
	}

	public Transform GetVirtualCameraFollowTarget(VirtualCameraType type)
	{
		if (!m_VCDic.ContainsKey(type))
		{
			return null;
		}
		var _go = m_VCDic[type];
		if (_go != null)
		{
			var _virtualCam = _go.GetComponent<CinemachineVirtualCamera>();
			if (_virtualCam != null)
			{
				return _virtualCam.Follow;
			}
		}
		return null;
	}
}
