// Stand-in for the rewarded-video ad service (outside code): a request is only counted and logged.
public class AdManager
{
    public static AdManager adInstance = new AdManager();
    public int m_iRequests;

    public void RequestRewardBasedVideo()
    {
        m_iRequests++;
        UnityEngine.Debug.Log("AdManager.RequestRewardBasedVideo (request " + m_iRequests + ")");
    }
}
