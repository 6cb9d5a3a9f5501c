using UnityEngine;

namespace BugoSDK
{
    /// <summary>
    /// On an entry icon with an Animator: the last frame of its fade animation calls CloseUI, which
    /// deactivates the icon once it has faded out.
    /// </summary>
    public class BugoCloseUI : MonoBehaviour
    {
        public void CloseUI()
        {
            Animator ani = GetComponent<Animator>();
            if (ani != null && ani.GetBool("Fade"))
            {
                gameObject.SetActive(false);
            }
        }
    }
}
