// Stand-in for the publisher's PII reporter component (global SPTNGPII): no PII service; Send prints what would be sent.
using UnityEngine;

public class SPTNGPII : MonoBehaviour
{
    string m_playerId;
    string m_productVersion;
    string m_email;

    public void setPlayerId(string playerId) { m_playerId = playerId; }
    public void setProductVersion(string productVersion) { m_productVersion = productVersion; }
    public void setEmail(string email) { m_email = email; }

    public void Send()
    {
        StandIn.Host.WriteLog("[SPTNGPII] player " + m_playerId + ", version " + m_productVersion + ", email " + m_email);
    }
}
