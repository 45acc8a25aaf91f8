/*
 * NpChatSystem.Receive calls these callbacks, one per server command name, from inside
 * NpCloudSystem.Update on the caller's thread.
 */
namespace Valvador.Cloud
{
    /// <summary>
    /// チャットのリスナー ( NpCloud.Update の中で呼ばれる )
    /// 参加、退室、退会、メッセージは、本人への応答とルームメンバーへの通知を兼ねる
    /// </summary>
    public interface INpChat
    {
        void OnGetRoomList(NpChatRoom[] rooms);
        void OnCreateRoom(NpChatRoom room, NpChatMessage message);
        void OnJoinRoom(NpChatMessage message);
        void OnRecconectRoom(NpChatMessage message);
        void OnLeaveRoom(NpChatMessage message);
        void OnRemoveRoom(string roomId);
        void OnForceLeaveRoom(NpChatMessage message);
        void OnMessage(NpChatMessage message);
        void OnGetRoomMsgLog(string roomId, NpChatMessage[] messages);
    }
}
