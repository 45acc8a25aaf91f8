/*
 * Turns chat calls into NpVrmpMessage requests sent through the shared NpCloudSystem connection,
 * and routes the server's replies back to one INpChat listener. Constructing an instance registers
 * it as the shared system's chat target, so the latest one constructed gets every reply that
 * NpCloudSystem.Update does not handle itself. Sends run synchronously on the caller's thread, and
 * replies arrive only when Update drains the queue.
 */
using System.Collections.Generic;

namespace Valvador.Cloud
{
    /// <summary>
    /// チャット処理 : 要求をサーバーに送り、応答をリスナーに渡す
    /// </summary>
    public class NpChatSystem
    {
        private INpChat mListener;		//!< リスナー

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="listener">リスナー</param>
        public NpChatSystem(INpChat listener)
        {
            mListener = listener;
            // This replaces any earlier registration, so an older instance stops receiving
            // replies.
            NpCloudSystem.Instance.Chat = this;
        }

        public void GetRoomList(NpChatGetRoomListData parameter)
        {
            Send(new NpVrmpMessage { Command = "GetRoomList", Type = parameter.Type });
        }

        public void CreateRoom(string roomName, byte type, string message, object param)
        {
            Send(new NpVrmpMessage { Command = "CreateRoom", RoomName = roomName, Type = type, Message = message, Param = param });
        }

        public void LeaveRoom(string roomId, uint userId, string message, Dictionary<string, object> param)
        {
            Send(new NpVrmpMessage { Command = "LeaveRoom", RoomId = roomId, UserId = userId, Message = message, Param = param });
        }

        public void JoinRoom(string roomId, string message, object param)
        {
            Send(new NpVrmpMessage { Command = "JoinRoom", RoomId = roomId, Message = message, Param = param });
        }

        public void RecconectRoom(string roomId, string message, object param)
        {
            // The "Recconect" spelling must stay identical to the case in Receive, or replies to
            // this request go unrouted.
            Send(new NpVrmpMessage { Command = "RecconectRoom", RoomId = roomId, Message = message, Param = param });
        }

        public void RemoveRoom(string roomId)
        {
            Send(new NpVrmpMessage { Command = "RemoveRoom", RoomId = roomId });
        }

        public void ForceLeaveRoom(string roomId, uint targetUserId)
        {
            // The target user's ID travels in UserId, the same field LeaveRoom uses for the
            // leaving user.
            Send(new NpVrmpMessage { Command = "ForceLeaveRoom", RoomId = roomId, UserId = targetUserId });
        }

        public void SendMessage(string roomId, string message, object parameter, bool ngCheck)
        {
            Send(new NpVrmpMessage { Command = "SendMessage", RoomId = roomId, Message = message, Param = parameter, NgCheck = ngCheck });
        }

        public void GetRoomMsgLog(string roomId, int limit)
        {
            Send(new NpVrmpMessage { Command = "GetRoomMsgLog", RoomId = roomId, Limit = limit });
        }

        /// <summary>
        /// サーバーの応答をリスナーに渡す
        /// </summary>
        internal void Receive(NpVrmpMessage message)
        {
            // Commands not listed are dropped silently; only messages that NpCloudSystem.Update
            // did not handle itself (Connect, Disconnect, Error, FindUser) get here.
            switch (message.Command)
            {
                case "GetRoomList": mListener.OnGetRoomList(message.Rooms); break;
                // The message is passed as well, so the creator's Message and Param reach the
                // listener.
                case "CreateRoom": mListener.OnCreateRoom(message.Room, message); break;
                case "JoinRoom": mListener.OnJoinRoom(message); break;
                case "RecconectRoom": mListener.OnRecconectRoom(message); break;
                case "LeaveRoom": mListener.OnLeaveRoom(message); break;
                case "RemoveRoom": mListener.OnRemoveRoom(message.RoomId); break;
                case "ForceLeaveRoom": mListener.OnForceLeaveRoom(message); break;
                case "SendMessage": mListener.OnMessage(message); break;
                case "GetRoomMsgLog": mListener.OnGetRoomMsgLog(message.RoomId, message.Log); break;
            }
        }

        private static void Send(NpVrmpMessage message)
        {
            // When not connected nothing is sent, and an error with code 0x320 arrives later
            // through NpCloudSystem.Update as OnException.
            NpCloudSystem.Instance.Vrmp.Send(message);
        }
    }
}
