using QuameVio.BubbleShooter;
// using QuameVio.Frameworks.Environment; (no such namespace in this game)
// using QuameVio.Frameworks.Events; (no such namespace in this game)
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
