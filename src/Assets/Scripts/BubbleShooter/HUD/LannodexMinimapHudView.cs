/*
 * Minimap HUD view whose refresh only logs a warning, and which forwards the no-hearts popup
 * request to the serialized collection HUD manager when one is assigned.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Environment;
using QuameVio.Frameworks.Events;
using QuameVio.Lannodex;
using UnityEngine;

public class LannodexMinimapHudView : MonoMinimapHudView
{
	#region Fields
	[SerializeField]
	private CollectionHudManager m_collectionHudManager;
	#endregion

	#region Methods
	protected override void RefreshView()
	{
		LogIt.Warn(new object[]
		{
			this,
			"Does Nothing!"
		});
	}

	public override void OpenNoHeartsPopup()
	{
		if(m_collectionHudManager != null)
		{
			m_collectionHudManager.OpenNoHeartsPopup();
		}
	}
	#endregion
}
