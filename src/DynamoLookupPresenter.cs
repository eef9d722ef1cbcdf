/*
 * Looks up a player by the id typed into the input field through the LannodexDynamoDB singleton
 * and shows the player's dump, or a failure message, in the output text.
 */
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

public class DynamoLookupPresenter : MonoBehaviour
{
	[SerializeField] InputField m_idInputField;
	[SerializeField] Text m_outputText;

	LannodexDynamoDB m_dynamoDb { get { return LannodexDynamoDB.Instance; } }

	public void LookupViaPlayerId()
	{
		var playerId = m_idInputField.text;
		m_dynamoDb.LoadPlayerById(DynamoCallback, playerId, false, true);
	}

	public void LookupViaFacebookId()
	{
		var fbId = m_idInputField.text;
		// Same call as the player id lookup, except that the third flag is true instead of false.
		m_dynamoDb.LoadPlayerById(DynamoCallback, fbId, true, true);
	}
	
	void DynamoCallback(bool wasSuccessful, bool notFound, bool wasCorrupted, LannodexPlayerData playerData)
	{
		if (wasSuccessful)
		{
			m_outputText.text = playerData.Dump();
		}
		else
		{
			m_outputText.text = "Not successful.";
		}
	}
}
