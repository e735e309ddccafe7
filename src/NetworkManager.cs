/*
 * Keeps one TCP connection to a game server inside a Unity component: connecting, reconnecting,
 * heartbeat and ping reporting, and moving bytes between the socket and the Lua side. Connect and
 * send callbacks run on socket threads, so connect results are passed as eReconennectMsgType
 * values through a locked queue. Update empties that queue each frame and then polls the socket.
 * Received bytes are copied into pooled MemBlocks in MsgList, gs_recv is called while bReciveFlag
 * is set, and then at most one queued send is started. Lua reads exact byte counts back with
 * GetMsg and can push bytes back with InsertMsg or CoverMsgToList. ConnectSever must run before
 * Reconnect or StartReconnect, because both use the endpoint and address family it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.LuaFramework.Scripts.Game.Manager;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LuaFramework {
    public class NetworkManager : Base {
        /// <summary>
        /// Replaced on every connect attempt: Closed, Reconnect and StartReconnect close the old
        /// socket and clear the field first. Update and SendMessage treat null or not Connected as
        /// offline.
        /// </summary>
        private Socket ClientSock;
        private float send_start_tm = 0;
        public float send_time_out_set = 5f;
        /// <summary>
        /// Gate for Update's receive and send and for SendMessage. It becomes true only when a
        /// ConnectSuccess or ReconnectSuccess message is handled, and false in StopHeartMsg and
        /// Reset.
        /// </summary>
        private bool bNetwork_valiable = false;
        /// <summary>
        /// Set by ConnectSever and reused unchanged by every later Reconnect and StartReconnect.
        /// </summary>
        private IPEndPoint SeverIP = null;
		/// <summary>
		/// Address family from CompatibilityIP.GetIpType; every new socket is created with it.
		/// </summary>
		private AddressFamily IPType;
        private int nPort = 0;
        private bool bReconnect = false;
        /// <summary>
        /// Attempts in the current round. StartReconnect adds one before each try, and
        /// reconnectCallback retries while it is below nMaxReconnectTime, so one round is 5
        /// attempts.
        /// </summary>
        private int nReconnectTime = 0;
        private int nMaxReconnectTime = 5;
        private int nMaxReconnectRound = 3;
        /// <summary>
        /// Rounds that ended in ReconnectFail. It is reset to 0 on ReconnectSuccess, and at
        /// nMaxReconnectRound the error box replaces the retry message.
        /// </summary>
        private int nReconnectRound = 0;
        /// <summary>
        /// Time of the last heartbeat reply, or of StartHeartMsg; ping and the timeout check both
        /// measure from it.
        /// </summary>
        private float fHeartTime = 0;
        private float fHeartRepeatTime = 10;
        private float fCheckReconnectTime = 2f;
        /// <summary>
        /// Set when a heartbeat looks overdue and cleared by ReciveHeartMsg; the delayed check
        /// reconnects only if it is still set.
        /// </summary>
        private bool bCheckNoConnect = false;
        /// <summary>
        /// Holds the blocks that received data is copied into; GetMsg returns spent blocks to it.
        /// </summary>
        private MemPool m_msgPool = null;

        private float fPing = 0;
        private string strSever = string.Empty; //当前连上的服务器
        private string strSelIp = string.Empty; //切换的服务器
        private bool bSelServer = false;
        private float fConnetTime = 0; //连接所需时间
        private bool IsConnentSucces = false;
        private float fStartConnectTime = 0;
        /// <summary>
        /// Set when data arrives and cleared only through SetReciveFlag, so gs_recv keeps being
        /// called every frame until the Lua side clears it.
        /// </summary>
        private bool bReciveFlag = false;
        private int nLoopCount = 0;
        /// <summary>
        /// Received chunks in arrival order; GetMsg consumes from the front.
        /// </summary>
        private List<MemBlock> MsgList = new List<MemBlock>();
        public bool bShowRecvMsg = false;
        /// <summary>
        /// Cleared and refilled each frame for Socket.Select, which removes sockets that have
        /// nothing to read.
        /// </summary>
        private ArrayList SocketList = new ArrayList();
        private class MsgBuf
        {
            public byte[] Msg;
            public int nLen;
        };
        /// <summary>
        /// Outgoing messages. Only one send is in flight at a time: bSendComplated is false from
        /// BeginSend until sendCallback runs or the send fails at once.
        /// </summary>
        private Queue<byte[]> SendQueue = new Queue<byte[]>();
        private bool bSendComplated = true;
  
        /// <summary>
        /// Written by socket callback threads and read by Update on the main thread, so every
        /// access takes its lock.
        /// </summary>
        Queue<eReconennectMsgType> m_ReconnectAsyncMsg = new Queue<eReconennectMsgType>();
        /// <summary>
        /// Messages keep their order, and nothing runs until the next Update handles them.
        /// </summary>
        public void PushReconnectAsyncMsg(eReconennectMsgType msg)
        {
            lock (m_ReconnectAsyncMsg)
            {
                m_ReconnectAsyncMsg.Enqueue(msg);
            }
        }

        void DealNetWorkAsyncMsg()
        {
            // The queue is filled from socket callback threads, so it is emptied under its lock
            // before the messages are handled on the main thread.
            eReconennectMsgType[] msgs;
            lock (m_ReconnectAsyncMsg)
            {
                msgs = m_ReconnectAsyncMsg.ToArray();
                m_ReconnectAsyncMsg.Clear();
            }
            foreach (eReconennectMsgType it in msgs)
            {
                switch (it)
                {
                    // Pushed by reconnectCallback while attempts remain; the next attempt starts
                    // at once without resetting nReconnectTime.
                    case eReconennectMsgType.DoReconnect:
                        StartReconnect();
                        break;
                    // bSendComplated is forced back to true so a send left unfinished on the old
                    // socket cannot stall the queue.
                    case eReconennectMsgType.ReconnectSuccess:
                        StartCoroutine(AskMyIP());
                        Util.CallGlobalMethod("LoginToServer");
                        gamemager.WaitObj.HideReconectWait();
                        nReconnectRound = 0;
                        bNetwork_valiable = true;
                        bSendComplated = true;

                        Util.Log("connectSuccess", false);
                        break;
					// bReconnect goes false so the heartbeat timeout can start a new round later.
					// Example: a third failed round makes nReconnectRound 3, and 3 >= 3 shows the
					// error box instead of the retry message.
					case eReconennectMsgType.ReconnectFail:
						StartCoroutine(AskMyIP());
						bReconnect = false;
                        gamemager.WaitObj.HideReconectWait();
                        nReconnectRound++;
                        if (nReconnectRound >= nMaxReconnectRound)
                        {
                            Util.CallGlobalMethod("call_message_box", "net_work_error", 10053);
                        }
                        else
                        {
                            var ret = Util.CallGlobalMethod("getStringTranslation", "T_110002");
                            gamemager.OpenMsg(Convert.ToString(ret[0]), MsgType.Type_ReconnectFail);
                        }
						break;
					// Pushed by connectCallback for a first connect; no counter is kept, so each
					// failure only shows the message.
					case eReconennectMsgType.ConnectServerFail:
						StartCoroutine(AskMyIP());
						var ret1 = Util.CallGlobalMethod("getStringTranslation", "T_110002");
						gamemager.OpenMsg(Convert.ToString(ret1[0]), MsgType.Type_ConnectFail);
						break;
					case eReconennectMsgType.DoConnect:
						// Reconnect is started by name after 0.33 s rather than inside this loop.
						Invoke("Reconnect", 0.33f);
						break;
					case eReconennectMsgType.ConnectSuccess:
						// Same gates as ReconnectSuccess, but the round counter and the wait
						// screen are left as they are.
						StartCoroutine(AskMyIP());
						bNetwork_valiable = true;
						bSendComplated = true;
						Util.CallGlobalMethod("LoginToServer");
						Util.Log("connectSuccess", false);
						break;
				}
			}
		}
		/// <summary>
		/// True from StartReconnect until a ReconnectFail is handled, or until SetIsReconnect or
		/// Reset changes it.
		/// </summary>
		public bool bReconnecting { get { return bReconnect; } }

		// Use this for initialization
		void Awake()
        {
            // The pool must exist before the first receive; ping reports start at once and repeat
            // every 120 s.
            m_msgPool = new MemPool(100, 4096);
            InvokeRepeating("ReportPing", 0f, 120.0f);
        }

        public void StartHeartMsg()
        {
            // The first heartbeat is sent immediately. fHeartTime is reset so the first timeout
            // check measures from now rather than from an old reply.
            InvokeRepeating("SendHeartMsg", 0.0f, fHeartRepeatTime);
            fHeartTime = Time.realtimeSinceStartup;
        }

        //解析url
        public string ParseUrlToIp(string strUrl)
        {
            // Dns.GetHostEntry blocks the calling thread. The result is the first address as a
            // string, or null when there are no addresses or the lookup throws; the elapsed time
            // is logged only on the empty case.
            try
            {
                float beg = Time.realtimeSinceStartup;
                IPHostEntry ipHostEntry = Dns.GetHostEntry(strUrl);

                IPAddress[] address = ipHostEntry.AddressList;
                if (address != null && address.Length > 0)
                {
                    return address[0].ToString();
                }
                Util.Log("time" + (Time.realtimeSinceStartup - beg));
            }
            catch(System.Exception ex)
            {
                Util.Log(ex.Message);
            }
            return null;
        }

        public void TestReconnect()
        {
            // Goes into the same reconnect round as a heartbeat timeout, but without the 2 s
            // confirmation.
            bReconnect = true;
            CancelInvoke("SendHeartMsg");
            nReconnectTime = 0;
            StartReconnect();
        }

        public void StopHeartMsg()
        {
            // Only stops the heartbeat and the gate; the socket itself stays open.
            CancelInvoke("SendHeartMsg");
            bNetwork_valiable = false;

        }

        public float PingValue { get { return fPing; } }
        private void SendHeartMsg()
        {
            //发送心跳包
            Util.Log("Heart Msg!", true, false, LogColor.Red);
            // fPing is half the time since the last reply. Example: last reply at 100 s and now
            // 110.4 s gives fPing 5.2, and since 10.4 > 10 the timeout check below starts.
            Util.CallGlobalMethod("SendHeart");

            //计算Ping值
            fPing = (Time.realtimeSinceStartup - fHeartTime) / 2f;


            //检验如果超过10s则重连
            if (!bReconnect && Time.realtimeSinceStartup - fHeartTime > fHeartRepeatTime)
            {
                Util.Log("Check Is No Connect ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                //再检测一次是否断开
                bCheckNoConnect = true;
                // The reply gets fCheckReconnectTime (2 s) more. If ReciveHeartMsg has not cleared
                // the flag by then, heartbeats stop and a new round of attempts starts from 0.
                TimerManager.Add(fCheckReconnectTime, delegate (object p)
                {
                    if (bCheckNoConnect)
                    {
                        Util.Log("Check Connect False Reconnect ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                        bCheckNoConnect = false;
                        bReconnect = true;
                        CancelInvoke("SendHeartMsg");
                        //执行重连
                        nReconnectTime = 0;
                        StartReconnect();
                    }
                    else
                    {
                        Util.Log("Check Connect OK ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                    }
                }, null);
            }
        }

        public void ReciveHeartMsg()
        {
            // Moves the timeout window forward and cancels a pending timeout check.
            fHeartTime = Time.realtimeSinceStartup;
            bCheckNoConnect = false;
        }

        //连接的服务器
        public string strNewIP { get { return strSelIp; } }

        public string GetCurServerIP()
        {
           return strSever;
        }

        public bool IsSelSever()
        {
            return bSelServer;
        }

        public void SetIsSelServer(bool bValue)
        {
            bSelServer = bValue;
        }
        //记录切服务器的ip
        public void SetNewSelIP(string strIP)
        {
            strSelIp = strIP;

            // The new IP is compared only in the ConnectSever, StartGame, LogFail and ChangeSever
            // states. In the other states it is only stored, and ConnectSever picks it up later.
            switch (gamemager.CurState)
            {
                case GameState.Game_CheckDB:
                    break;
                case GameState.Game_Update:
                    break;
                case GameState.Game_LoadLua:
                    break;
                case GameState.Game_ConnectSever:
                    CompareIP();
                    break;
                case GameState.Game_ReciveDataAndLoad:
                    break;
                case GameState.Game_StartGame:
                    CompareIP();
                    break;
                case GameState.Game_LogFail:
                    CompareIP();
                    break;
                case GameState.Game_ChangeSever:
                    CompareIP();
                    break;
                default:
                    break;
            }
        }

       
        //重新连接服务器
        public bool CompareIP()
        {
            //如果切换的IP为空不切换
            if(strSelIp == string.Empty)
            {
                // Returns true when no switch is needed, and false after the game has been reset
                // toward the selected server.
                return true;
            }

            //当切换的ip不同时
            if (strSever != strSelIp)
            {
                Util.Log("SelServer " + strSelIp, true, false, LogColor.Red);
                //保存下次从新连接服务器
                gamemager.SetServerIp(strSelIp);
                gamemager.ResetGame();
                Util.CallGlobalMethod("ReSetGame");
                gamemager.SetCurGameState(GameState.Game_ChangeSever);
                gamemager.SetServerIp(strSelIp);

                return false;
            }
            return true;           
        }

        private void Harvest()
        {
            Util.CallGlobalMethod("harvest_res");
        }

        void CheckConnect()
        {
			// The check runs only when the call returns more than one value. It cancels its own
			// repeating invoke, so each Reconnect leads to one check.
			var ret = Util.CallGlobalMethod("isconnectserver");
			if (ret != null&&ret.Length>1)
            {
                bool isConnect = Convert.ToBoolean(ret[0]);
                if (!isConnect)
                {
                    SDKMager.AutoShowFAQs();
                }
            }
            CancelInvoke("CheckConnect");
        }

        public void ConnectSever(string strIP, int Port)
        {
			// During maintenance nothing is connected and no fields change.
			if(gamemager.getIsMaintain())
			{
				return;
			}
			// A selected server that differs from the one passed in wins, and is stored as the
			// server IP.
			if (strSelIp != string.Empty && strSelIp != strIP)
            {
                strIP = strSelIp;
                gamemager.SetServerIp(strSelIp);
            }

            s_ServerIp = strIP;

            //日志打点 开始连服务器
            Logmager.AddDataToList("boot", "connectgameserver", "boot");
           
			string ip;
			// Converts the host into an address string and an address family, which
			// IPAddress.Parse and the socket constructor then use.
			CompatibilityIP.GetIpType(strIP, Convert.ToString(Port), out ip, out IPType);	
			
			IPAddress IP = IPAddress.Parse(ip);
            SeverIP = new IPEndPoint(IP, Port);

			// Blocks for up to 2 s. The outcome still arrives later through connectCallback and
			// the message queue, and strSever and nPort are stored afterwards.
			Reconnect();

			//保存下来
			strSever = strIP;
			nPort = Port;

			UpdateMager.RefreshProcess(84, 100);
		}

		public static bool IsLocalIPV4()
		{
			return GetLocalIPType() == AddressFamily.InterNetwork;
		}

		public static AddressFamily GetLocalIPType()
		{
			// Returns InterNetworkV6 as soon as any local address is IPv6, otherwise InterNetwork;
			// a host with both kinds reports V6.
			IPAddress[] addrList = Dns.GetHostAddresses(Dns.GetHostName());
			foreach (IPAddress ip in addrList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetworkV6)
				{
					return AddressFamily.InterNetworkV6;
				}
			}

			return AddressFamily.InterNetwork;
		}


		public bool Reconnect()
        {
            // Closes any earlier socket before opening the new one, and schedules CheckConnect.
            if (ClientSock != null)
            {
                ClientSock.Close();
            }
            ClientSock = null;

            //反复检查是否真的连接上了，否则就要重连(IO cp 切换地区时进行)
            InvokeRepeating("CheckConnect", 0, 15f);
            ClientSock = new Socket(IPType, SocketType.Stream, ProtocolType.Tcp);
            IAsyncResult connect = ClientSock.BeginConnect(SeverIP, new AsyncCallback(connectCallback), ClientSock);
            Util.Log("connectIP:" + SeverIP.ToString());
            gamemager.IpText.text = (SeverIP.ToString());
            if(SeverIP.ToString().IndexOf("192") != -1)
            {
                gamemager.IpText.transform.parent.gameObject.SetActive(true);
            }

            // Waits on the main thread until the connect completes or 2000 ms pass, and returns
            // which happened.
            return connect.AsyncWaitHandle.WaitOne(2000, true);
        }

        private void connectCallback(IAsyncResult asyncConnect)
        {
            // Runs on a socket thread, so it only queues a message for Update to handle.
            Socket remote = (Socket)asyncConnect.AsyncState;
            try
            {
                remote.EndConnect(asyncConnect);
            }
            catch
            {
                //回调了 但是没有连接上
                PushReconnectAsyncMsg(eReconennectMsgType.ConnectServerFail);
                return;
            }

            //通知主线程登陆
            PushReconnectAsyncMsg(eReconennectMsgType.ConnectSuccess);
        }

        public void SetIsReconnect(bool bValue)
        {
            bReconnect = bValue;
        }

        public void SetIsConnectServer(bool bValue)
        {
            IsConnentSucces = bValue;
        }

        public void StartReconnect()
        {
            // Clears chat data and drops every unsent message before the new attempt. Example: a
            // new round sets nReconnectTime to 0, so this logs "The 0 time" and the counter
            // becomes 1.
            Util.CallMethod("chat_main", "RemoveAllData");
            bReconnect = true;

            //断线重连切换头像
            gamemager.WaitObj.ShowReconnectWait();

            if (ClientSock != null)
            {
                ClientSock.Close();
            }
            ClientSock = null;
            SendQueue.Clear();

            IsConnentSucces = false;
            Util.Log("The " + nReconnectTime + "  time");

            nReconnectTime++;          

            //尝试重新连接
            ClientSock = new Socket(IPType, SocketType.Stream, ProtocolType.Tcp);
            System.IAsyncResult connect = ClientSock.BeginConnect(SeverIP, new AsyncCallback(reconnectCallback), ClientSock);
            Util.Log("connectIP:" + SeverIP.ToString());
            gamemager.IpText.text = (SeverIP.ToString());
            fStartConnectTime = Time.time;
        }

        private void reconnectCallback(IAsyncResult asyncConnect)
        {
           
            // Attempt count check: after failures at counts 1 to 4 a retry is queued; a failure at
            // 5 is not below 5, so ReconnectFail is queued.
            Socket remote = (Socket)asyncConnect.AsyncState;
			try
			{
				remote.EndConnect(asyncConnect);
			}
			catch
			{
				if (nReconnectTime < nMaxReconnectTime)
				{
					//到主线程启动重连
					PushReconnectAsyncMsg(eReconennectMsgType.DoReconnect);
				}
				else
				{
					//回调了 但是没有连接上
					//主线程弹出消息框重新连接还是返回登陆界面
					PushReconnectAsyncMsg(eReconennectMsgType.ReconnectFail);
                }

                return;
			}

            PushReconnectAsyncMsg(eReconennectMsgType.ReconnectSuccess);
        }

        public void SetReciveFlag(bool bFlag)
        {
            bReciveFlag = bFlag;
        }

        private void ReportPing()
        {
            // Skipped until ConnectSever has stored a server IP. When the client IP is still
            // unknown, it is fetched instead and reported on the next 120 s call.
            if(s_ServerIp != string.Empty)
            {
                s_ServerPing = UpdateManager.TestNetConnectity(s_ServerIp);
                if (s_MyIP != string.Empty)
                {
                    PingDataList.Clear();
                    PingDataList.Add("C->S:Ping", s_MyIP + "->" + s_ServerIp + ":" + Convert.ToString(s_ServerPing));
                    TalkingDataGA.OnEvent("PingReport", PingDataList);
                }
                else
                {
                    StartCoroutine(AskMyIP());
                }
            }
          
        }
       
        // Update is called once per frame
        void Update()
        {
            // Queued connect results are handled first, so a success handled here opens the gate
            // in the same frame.
            DealNetWorkAsyncMsg();
			if (!bNetwork_valiable)
            {
                return;
            }
            if (ClientSock == null || !ClientSock.Connected)
            {
                return;
            }

            //当数据收到的时候，则存储起来
            //搞一个arraylist，因为一个socket只能检测最大是64个，一次方便扩展
            SocketList.Clear();
            SocketList.Add(ClientSock);

            // A zero timeout returns at once and leaves only readable sockets in the list, so the
            // Receive below does not wait.
            Socket.Select(SocketList, null, null, 0);
            for (int i = 0; i < SocketList.Count; i++)
            {
                int nLen = -1;
			    try{
                    // Reads at most the 4096 bytes of the shared buffer per socket per frame.
                    nLen = ((Socket)SocketList[i]).Receive(bytes);
               } catch (SocketException ex){
                        Util.Log("Socket Exception:" +ex);
                            //套接字已连接 (内部)
                        if (ex.ErrorCode == -1)
				        {				
                        
				        }

                        //如果正在强行关闭连接
                        if (ex.ErrorCode == 10054)
				        {
					        Util.Log("server disconnected.");
				        }

                        if (ex.ErrorCode == 10053)
                        {
                            Util.Log("ConnectionAborted.",true,false,LogColor.Red);
                        }

                        //如果重新连接完成，否则就关闭连接
                        Closed();
			    }
			    catch(System.Exception ex){
			            Util.Log("Socket Exception:" +ex.Message,true,false,LogColor.Red);
			    }
			
                // After a SocketException the socket is already closed and nLen stays -1, so only
                // the 0-byte case below closes it.
                if(nLen > 0)
                {
                    //将收到的数据存储起来，方便处理
                    MemBlock data = m_msgPool.getMemBlock();
                    // The data is copied because the shared buffer is overwritten on the next
                    // read.
                    data.setLength(nLen);
                    Array.Copy(bytes,0,data.m_data,0,nLen);
                    MsgList.Add(data);
                    bReciveFlag = true;
                }
                else
                {
                    Util.Log("ReciveData is null");
                    // 0 bytes means the server closed the link; a closed socket is not read again.
                    if (nLen == 0)
                    {
                        Closed();
                    }
                }                
                
            }

            //如果lua收完之后才设成false 
            //否则在lua处理处理完之前会有新数据进来
            if (bReciveFlag)
            {
                // Called every frame while the flag is set, even on frames with no new data.
                CallMethod("gs_recv");
            }
                       

            // Sending runs after receiving, with at most one message started per frame.
            MsgSend();
       
        }

        StringBuilder sendoutinfo = new StringBuilder();
        public string byteToHexStr(byte[] bytes, int nlen)
        {
            // Uses the same builder as sendCallback. Example: bytes {0x0A, 0xFF} with nlen 1 give
            // "0A"; a null array gives an empty string.
            sendoutinfo.Length = 0;
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length && i< nlen;i++ )
                {
                    // 格式说明，X2表示十六进制，当有英文字母时用大写格式。
                    sendoutinfo.Append(bytes[i].ToString("X2"));
                }
            }
            return sendoutinfo.ToString();
        }
        


        //开启message完全一样，两者必须协调好
        byte[] msg = null;

        private void MsgSend()
        {
            int nNum = SendQueue.Count;
            // Nothing is dequeued while a send is in flight or the socket is null, so N queued
            // messages take at least N frames.
            if (nNum <= 0)
            {
                return;
            }

            try
            {
                if (bSendComplated && ClientSock != null)
                {
                    byte[] sendmsg = SendQueue.Dequeue();
                    msg = sendmsg;
                    bSendComplated = false;
                    //防止对方机器掉线 发送失败
                    send_start_tm = Time.time;
                   SocketError Errorcode;
                    IAsyncResult send = ClientSock.BeginSend(sendmsg, 0, sendmsg.Length, SocketFlags.None, out Errorcode, new AsyncCallback(sendCallback), ClientSock);
                    // A send that fails at once returns null and never calls sendCallback.
                    if (send == null)
                    {
                        Util.Log("send message error:" + Errorcode);
                        bSendComplated = true;
                    }
                }
                else
                {
                    
                }

            
                
            }catch(SocketException)
            {
                Util.Log("send message error");
            }
        }

        

        private Dictionary<string, object> PingDataList = new Dictionary<string, object>();
        

        #region SendData
        public void SendMessage(byte[] SendMsg)
        {
            // When offline the message is dropped and logged, not kept for later.
            if (ClientSock == null || !ClientSock.Connected || !bNetwork_valiable)
            {
                Util.Log("Socket Not Connected");
                return;
            }
            SendQueue.Enqueue(SendMsg);
        }

        private void sendCallback(IAsyncResult asyncSend)
        {
            // Runs on a socket thread and only ends the send and sets bSendComplated; the next
            // message is picked up by MsgSend in a later Update.
            Socket remote = (Socket)asyncSend.AsyncState;
            // This runs on a socket thread, and ends the send on the socket it was started on,
            // which a reconnect may have replaced since.
            try
            {
                remote.EndSend(asyncSend);
            }
            catch (System.Exception ex)
            {
                Util.Log("send message error:" + ex.Message);
            }
			bSendComplated = true;

            // Hex logging of the message happens only when AppConst.bPostInfoToServer is set.
            if (!AppConst.bPostInfoToServer)
            {
                return;
            }

            sendoutinfo.Length = 0;
            if (msg != null && msg.Length != 0)
            {
                foreach (byte b in msg)
                {
                    sendoutinfo.Append(string.Format("{0:X2}", b));
                }
            }
            Debuger.Log("Send:" + sendoutinfo.ToString());
        }
        #endregion

		#region CloeSocket
		public void Closed()
		{
			// Leaves bNetwork_valiable unchanged; Update then stops at its null check until a new
			// connection succeeds.
			if (ClientSock != null)
			{
                ClientSock.Close();
				ClientSock = null;
			}
		}
		#endregion

        /// <summary>
        /// Sums the lengths of all queued blocks; GetMsg calls it inside its lock.
        /// </summary>
        int GetTotalLen()
        {
            int nLen = 0;
            for (int i = 0; i < MsgList.Count; i++)
            {
                nLen += MsgList[i].getLength();
            }
            return nLen;
        }
        public byte[] GetMsg(int nLen)
        {
            lock (MsgList)
            {
                int nTmpLen = GetTotalLen();
                // If there are not enough bytes, null is returned and MsgList is left as it is.
                if (nTmpLen < nLen)
                {
                    return null;
                }
                byte[] data = new byte[nLen];
                int nIndex = 0;
                for (int i = 0; i < MsgList.Count; i++)
                {
                    MemBlock tempdata = MsgList[i];
                    if (tempdata == null)
                    {
                        MsgList.RemoveAt(i--);
                        continue;
                    }

                    int nNeedLen = nLen - nIndex;
                    // Example: blocks of 3 and 10 bytes and nLen 5. The 3-byte block is copied
                    // whole, recycled and removed. The 10-byte block gives 2 bytes, and its other
                    // 8 move to a fresh block that takes its place. A block exactly as long as the
                    // bytes still needed takes this else branch and leaves a 0-length block in
                    // front.
                    if (tempdata.getLength() < nNeedLen)
                    {
                        Array.Copy(tempdata.m_data, 0, data, nIndex, tempdata.getLength());
                        nIndex += tempdata.getLength();

                        m_msgPool.recycleMemBlock(tempdata);
                        MsgList.RemoveAt(i--);
                    }
                    else
                    {

                        Array.Copy(tempdata.m_data, 0, data, nIndex, nNeedLen);
                        MemBlock NewData = m_msgPool.getMemBlock();

                        Array.Copy(tempdata.m_data, nNeedLen, NewData.m_data, 0, tempdata.getLength() - nNeedLen);
                        NewData.setLength(tempdata.getLength() - nNeedLen);
                        m_msgPool.recycleMemBlock(tempdata);

                        MsgList[i] = NewData;

                        break;
                    }
                }

                return data;
            }          
        }

        public void CoverMsgToList(byte[] msg, int nIndex = 0)
        {
            // Replaces the block at nIndex without recycling the old one, or appends when the list
            // is shorter than that.
            if (MsgList.Count > nIndex)
            {
                MsgList[nIndex] = new MemBlock(m_msgPool, msg, msg.Length);
                return;
            }
            MsgList.Add(new MemBlock(m_msgPool, msg, msg.Length));
        }

        public void InsertMsg(byte[] Msg, int nInddex = 0)
        {
            // Null is ignored. With index 0 the bytes are read first by the next GetMsg.
            if(Msg == null)
            {
                return;
            }
            MsgList.Insert(nInddex, new MemBlock(m_msgPool, Msg, Msg.Length));
        }

        public object[] CallMethod(string func, params object[] args)
        {
            return Util.CallGlobalMethod(func, args);
        }

        private string s_ServerIp = string.Empty;
        private long s_ServerPing = 0;
        private string s_MyIP = string.Empty;

        /// <summary>
        /// Receive buffer shared by all reads; its 4096 bytes cap each Receive call.
        /// </summary>
        private byte[] bytes = new byte[1024 * 4];

        IEnumerator AskMyIP()
        {
            // Stores the response body as the client IP, or empty on error; ReportPing reads it.
            WWW www = new WWW(AppConst.strMyIPUrl);
            yield return www;
            if (www.error == null)
            {
                s_MyIP = www.text;
            }
            else
            {
                s_MyIP = string.Empty;
            }
        }

        void OnDestroy()
		{
            Closed();
        }

        /// <summary>
        /// Closes the socket and restores most fields to their starting values with fresh
        /// containers and pool. Invokes, strSelIp, bSelServer, fPing, nMaxReconnectRound and
        /// s_ServerIp are not touched, and queued reconnect messages are still handled by the next
        /// Update.
        /// </summary>
        public override void Reset()
        {
            OnDestroy();
            ClientSock = null;
            MsgList = new List<MemBlock>();
            SocketList = new ArrayList();
            SendQueue = new Queue<byte[]>();
            bSendComplated = true;
            send_start_tm = 0;
            send_time_out_set = 5f;
            bNetwork_valiable = false;
            SeverIP = null;
            strSever = string.Empty;
            nPort = 0;
            bReconnect = false;
            nReconnectTime = 0;
            nMaxReconnectTime = 5;
            nReconnectRound = 0;
            fHeartTime = 0;
            fHeartRepeatTime = 10;
            fCheckReconnectTime = 2f;
            bCheckNoConnect = false;
            m_msgPool = new MemPool(100, 4096);
            fStartConnectTime = 0;
            nLoopCount = 0;
            bShowRecvMsg = false;
            msg = null;
            sendoutinfo = new StringBuilder();
        }

    }
}
