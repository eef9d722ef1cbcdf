/*
 * Keeps a set of string lock ids and makes the button interactable only while the set is empty, so
 * several callers can each hold their own lock.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine.UI;

public class ButtonLocker : MonoBehaviour
{
	public Button button 
	{
		get { return m_button; }
		set { m_button = value; } 
	}
	
	private void Awake()
	{
		Init();
	}
	
	/// <summary>
	/// Creates the set lazily; each public member calls this, so locks can be added or queried even
	/// before Awake has run.
	/// </summary>
	private void Init()
	{
		if(lockers == null)
		{
			lockers = new HashSet<string>();
		}
	}
	
    private void Start()
    {
		UpdateButtonInteractable();
    }
	
	private void UpdateButtonInteractable()
	{
		if(m_button == null)
		{
			LogIt.Error(this,"null m_button");
		}
		else
		{
			m_button.interactable = !isLocked;
		}
	}
	
	public bool isLocked
	{
		get { 
			Init();
			return lockers.Count > 0; 
		}
	}  
	
	public void AddLock(string lockId)
	{
		Init();
		// Null, empty and repeated ids are ignored, but the button state is still refreshed.
		if(!string.IsNullOrEmpty(lockId) && !lockers.Contains(lockId))
		{
			lockers.Add(lockId);
		}
		
		UpdateButtonInteractable();
	}			
	
	public void RemoveLock(string lockId)
	{
		Init();
		if(!string.IsNullOrEmpty(lockId) && lockers.Contains(lockId))
		{
			lockers.Remove(lockId);
		}
		
		UpdateButtonInteractable();
	}
	
	public bool HasLock(string lockId)
	{
		Init();
		if(string.IsNullOrEmpty(lockId))
		{
			return false;
		}
		
		return lockers.Contains(lockId);
	}
	
	[SerializeField]
	private Button m_button;
	
	HashSet<string> lockers;
}
