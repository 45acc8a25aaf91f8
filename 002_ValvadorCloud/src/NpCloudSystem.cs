/*
 * A lazily created, process-wide holder of one NpVrmp connection, the cloud listener and the chat
 * system. Callers configure it with SetListener and then Connect, and must afterwards call Update
 * regularly. The receive loop only queues messages, and Update decodes and dispatches them on the
 * calling thread: connection events, errors and FindUser go to INpCloud, and everything else goes
 * to the registered NpChatSystem.
 */
using System.Collections.Generic;
using Valvador.Common.Exception;
using Valvador.Common.Log;

namespace Valvador.Cloud
{
    /// <summary>
    /// クラウド処理の共有インスタンス
    /// </summary>
    public class NpCloudSystem
    {
        private static NpCloudSystem sInstance;				//!< 共有インスタンス

        private INpCloud		mListener;					//!< リスナー
        private NpChatSystem	mChat;						//!< チャット
        private NpVrmp			mVrmp = new NpVrmp();		//!< 接続

        /// <summary>
        /// 共有インスタンス
        /// </summary>
        public static NpCloudSystem Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new NpCloudSystem();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// 共有インスタンスの破棄 ( 接続を閉じる )
        /// </summary>
        /// <param name="disposing">マネージリソースを解放するか</param>
        public static void DeleteInstance(bool disposing)
        {
            if (sInstance == null)
            {
                return;
            }

            // With disposing false the socket is left as it is and only the reference is dropped;
            // a later Instance call builds a fresh object with a new NpVrmp and no listener or
            // chat.
            if (disposing)
            {
                sInstance.mVrmp.Close();
            }
            sInstance = null;
        }

        /// <summary>
        /// 接続
        /// </summary>
        public NpVrmp Vrmp
        {
            get { return mVrmp; }
        }

        /// <summary>
        /// 接続中か
        /// </summary>
        public bool Active
        {
            get { return mVrmp.Active; }
        }

        /// <summary>
        /// チャット ( 応答の渡し先 )
        /// </summary>
        internal NpChatSystem Chat
        {
            set { mChat = value; }
        }

        /// <summary>
        /// リスナー設定
        /// </summary>
        public void SetListener(INpCloud listener, INpDebugLog debugLog)
        {
            mListener = listener;
            mVrmp.DebugLog = debugLog;
        }

        /// <summary>
        /// サーバー接続
        /// </summary>
        public void Connect(string url, uint uid, Dictionary<string, object> header)
        {
            mVrmp.Open(url, uid, header);
        }

        /// <summary>
        /// 起動 ( 一時停止前の接続を開き直す )
        /// </summary>
        public void Resume()
        {
            // This does nothing before the first Connect, since no URL is held yet, or while the
            // link is already open.
            mVrmp.Open();
        }

        /// <summary>
        /// 一時停止 ( 接続を閉じる )
        /// </summary>
        public void Suspend()
        {
            mVrmp.Close();
        }

        /// <summary>
        /// 更新処理 : 受信したメッセージをリスナーに渡す
        /// </summary>
        public void Update()
        {
            NpVrmpMessage message;
            // Every queued message is drained in one call, so listeners may run many times per
            // Update.
            while ((message = mVrmp.Dequeue()) != null)
            {
                // SetListener must come before the first Update that finds queued messages,
                // because mListener is used without a null check.
                switch (message.Command)
                {
                    case NpVrmp.COMMAND_CONNECT: mListener.OnConnect(); break;
                    case NpVrmp.COMMAND_DISCONNECT: mListener.OnDisconnect(); break;
                    case NpVrmp.COMMAND_ERROR: mListener.OnException(new NpException(message.Code)); break;
                    case "FindUser": mListener.OnFindUser(message.RoomId, message.Users); break;
                    default:
                        // Chat replies that arrive before any NpChatSystem exists are dropped.
                        if (mChat != null)
                        {
                            mChat.Receive(message);
                        }
                        break;
                }
            }
        }
    }
}
