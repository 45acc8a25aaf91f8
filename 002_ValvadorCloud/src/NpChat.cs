using System;
using System.Collections.Generic;

namespace Valvador.Cloud
{
    /// <summary>
    /// チャットクラス
    /// </summary>
    public class NpChat : IDisposable
    {
		//	BITコード通知定義
		private const byte	BIT_CODE_NONE			= 0x00;								//!< NONE
        /// <summary>
        /// Set once by Dispose and never cleared, so a disposed NpChat stays unusable.
        /// </summary>
        private const byte BIT_CODE_DISPOSE = 0x01;	//!<破棄済みフラグ

		//	メンバ変数
		private NpChatSystem	mSystem;						//!< システム
		/// <summary>
		/// Starts at BIT_CODE_NONE; only the dispose bit is ever set.
		/// </summary>
		private byte			mBitCode;					//!< BITコード


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="listner">内部起動用リスナー呼び出し先クラス</param>
        public NpChat(INpChat listner)
        {
            // Every request below goes to this one system object, which is created once per
            // NpChat.
            mSystem = new NpChatSystem(listner);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        /// <remarks>
        /// マネージリソースはすでに破棄されているので、アンマネージドリソースの破棄処理を記述する
        /// </remarks>
        ~NpChat()
        {
            // Passes false so the managed branch is skipped; only the dispose bit is set here.
            Dispose(false);
        }

        ///-------------------------------------------------
        // Public method
        ///-------------------------------------------------
        /// <summary>
        /// ルーム一覧取得処理を送信
        /// </summary>
        /// <param name="parameter">リスト取得形式</param>
        public void GetRoomList(NpChatGetRoomListData parameter)
        {
            // Every public request checks first, so after disposal it throws
            // ObjectDisposedException and nothing is forwarded.
            IsDispose();
            mSystem.GetRoomList(parameter);
        }

        /// <summary>
        /// チャットルーム作成処理を送信
        /// </summary>
        /// <param name="roomName">チャットルーム名</param>
        /// <param name="type">ルーム形式(0:NORMAL, 1:INSTANTLY)</param>
        /// <param name="message">作成時に参加者に送信するメッセージ</param>
        public void CreateRoom(string roomName, byte type, string message = "", object param = null)
        {
            IsDispose();
            mSystem.CreateRoom(roomName, type, message, param);
        }

        /// <summary>
        /// ルーム退室処理を送信
        /// </summary>
        /// <param name="roomID">チャットルーム名</param>
        /// <param name="userId">退室を行うユーザーID</param>
        public void LeaveRoom(string roomID, uint userId, string message = "", Dictionary<string, object> param = null)
        {
            IsDispose();
            mSystem.LeaveRoom(roomID, userId, message, param);
        }

        /// <summary>
        /// ルーム参加処理を送信
        /// </summary>
        /// <param name="roomId">チャットルーム名</param>
        /// <param name="message">参加時にルームに送信するメッセージ</param>
        public void JoinRoom(string roomId, string message = "", object param = null)
        {
            IsDispose();
            mSystem.JoinRoom(roomId, message, param);
        }

        /// <summary>
        /// ルーム再接続時のAPIデータ送信処理を送信
        /// </summary>
        /// <param name="roomId">チャットルーム名</param>
        /// <param name="message">参加時にルームに送信するメッセージ</param>
        public void RecconectRoom(string roomId, string message = "", object param = null)
        {
            IsDispose();
            mSystem.RecconectRoom(roomId, message, param);
        }

        /// <summary>
        /// ルーム破壊処理を送信
        /// </summary>
        /// <param name="roomId">チャットルーム名</param>
        public void RemoveRoom(string roomId)
        {
            IsDispose();
            mSystem.RemoveRoom(roomId);
        }

        /// <summary>
        /// ルームメンバー退会処理を送信
        /// </summary>
        /// <param name="roomId">チャットルーム名</param>
        /// <param name="targetUserId">退会させるユーザーのID</param>
        public void ForceLeaveRoom(string roomId, uint targetUserId)
        {
            IsDispose();
            mSystem.ForceLeaveRoom(roomId, targetUserId);
        }

        /// <summary>
        /// メッセージ送信処理を送信
        /// </summary>
        /// <param name="roomId">チャットルーム名</param>
        /// <param name="message">送信するメッセージ</param>
        public void SendMessage(string roomId, string message, object parameter = null, bool ngCheck = true)
        {
            IsDispose();
            mSystem.SendMessage(roomId, message, parameter, ngCheck);
        }

        /// <summary>
        /// 過去のメッセージ要求
        /// </summary>
        /// <param name="roomId">チャットルーム名</param>
        /// <param name="limit">要求件数</param>
        public void GetRoomMsgLog(string roomId, int limit)
        {
            IsDispose();
            mSystem.GetRoomMsgLog(roomId, limit);
        }

        ///-------------------------------------------------
        // Dispose method
        ///-------------------------------------------------
        /// <summary>
        /// Disposeパターン
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            //	マネージリソースの解放
            if (disposing)
            {
            }

            //	リリースフラグON
            mBitCode |= BIT_CODE_DISPOSE;
        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // Suppressing first means the finalizer will not run later for this instance. Calling
            // Dispose again only sets the same bit again.
            GC.SuppressFinalize(this);

            Dispose(true);
        }

        /// <summary>
        /// 破棄処理をしていないとコールバックされないアクセス関数に追加
        /// </summary>
        private void IsDispose()
        {
            // Only the dispose bit is tested, so any other bits in mBitCode do not matter here.
            if ((mBitCode & BIT_CODE_DISPOSE) == BIT_CODE_DISPOSE)
            {
                throw new ObjectDisposedException("NpChat");
            }
        }
    }
}
