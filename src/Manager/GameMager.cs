/*
 * Holds the game's current state and the chosen server, and turns state changes and the message
 * box's button into calls on the NetworkManager on the same GameObject. SetServerIp has to come
 * before a connecting state, because SetCurGameState reads the stored address at that moment and
 * connects at once. OpenMsg records which kind of box is open, and OnMsgConfirm uses that kind to
 * choose between a fresh connect and a reconnect check. WaitObject only shows or hides its own
 * GameObject.
 */
using LuaFramework;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.LuaFramework.Scripts.Game.Manager
{
    /// <summary>
    /// The game's state, the server to connect to, and the scene's IP text, wait object and message box.
    /// </summary>
    public class GameMager : MonoBehaviour
    {
        public Text IpText;
        public WaitObject WaitObj;
        public GameObject MsgBox;
        private MsgType eMsgType;
        /// <summary>
        /// Starts at Game_CheckDB, so no connect happens until a caller moves to Game_ConnectSever
        /// or Game_ChangeSever.
        /// </summary>
        private GameState eState = GameState.Game_CheckDB;
        private string strServerIp = string.Empty;
        private bool bMaintain = false;

        public GameState CurState { get { return eState; } }

        // Entering Game_ConnectSever or Game_ChangeSever connects to the server kept by SetServerIp.
        public void SetCurGameState(GameState state)
        {
            eState = state;
            // The state is stored before connecting, so anything reached from ConnectSever already
            // sees the new state.
            if (state == GameState.Game_ConnectSever || state == GameState.Game_ChangeSever)
            {
                GetComponent<NetworkManager>().ConnectSever(strServerIp, AppConst.nSeverPort);
            }
        }

        public void SetServerIp(string strIP)
        {
            strServerIp = strIP;
        }

        public bool getIsMaintain()
        {
            return bMaintain;
        }

        public void SetIsMaintain(bool bValue)
        {
            bMaintain = bValue;
        }

        public void OpenMsg(string strText, MsgType type)
        {
            eMsgType = type;
            MsgBox.SetActive(true);
            Debug.Log("MsgBox: " + strText);
        }

        // The message box's button.
        public void OnMsgConfirm()
        {
            MsgBox.SetActive(false);
            // A failed first connect queues a new connect; any other kind of box runs a reconnect
            // check instead.
            if (eMsgType == MsgType.Type_ConnectFail)
            {
                GetComponent<NetworkManager>().PushReconnectAsyncMsg(eReconennectMsgType.DoConnect);
            }
            else
            {
                GetComponent<NetworkManager>().TestReconnect();
            }
        }

        public void ResetGame()
        {
            // Calls Reset on each component deriving from Base on this GameObject.
            foreach (Base mgr in GetComponents<Base>())
            {
                mgr.Reset();
            }
        }
    }

    public class WaitObject : MonoBehaviour
    {
        public void ShowReconnectWait()
        {
            gameObject.SetActive(true);
            Debug.Log("Reconnect wait shown");
        }

        public void HideReconectWait()
        {
            gameObject.SetActive(false);
            Debug.Log("Reconnect wait hidden");
        }
    }
}
