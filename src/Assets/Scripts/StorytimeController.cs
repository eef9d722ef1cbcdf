/*
 * Button target that loads the village scene through LoadingScreen; the scene name is set in the
 * Inspector and defaults to "Village".
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class StorytimeController : MonoBehaviour
    {
        [SerializeField]
        private string villageSceneName = "Village";

        public void GoToVillage()
        {
            LoadingScreen.LoadLevel(villageSceneName);
        }
    }
}
