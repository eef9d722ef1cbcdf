using BubbleShooter;

public class IAnnounceToPurchaseService : UnityEngine.MonoBehaviour
{
	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
