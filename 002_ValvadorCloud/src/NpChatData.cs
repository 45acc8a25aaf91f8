/*
 * Plain data objects for chat. NpVrmpMessage is the one shape serialized to and from JSON for
 * every request and reply, carrying a Command name plus whichever fields that command uses.
 * Because it derives from NpChatMessage, a received message reaches listeners as an NpChatMessage
 * directly.
 */
namespace Valvador.Cloud
{
    /// <summary>
    /// ルーム一覧取得形式
    /// </summary>
    public class NpChatGetRoomListData
    {
        /// <summary>
        /// 一覧にするルーム形式(0:NORMAL, 1:INSTANTLY)
        /// </summary>
        public byte Type { get; set; }
    }

    /// <summary>
    /// チャットルーム
    /// </summary>
    public class NpChatRoom
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public byte Type { get; set; }
        public uint Owner { get; set; }
        public uint[] Members { get; set; }
    }

    /// <summary>
    /// ルームのメッセージ ( 参加、退室、退会の通知も )
    /// </summary>
    public class NpChatMessage
    {
        public string RoomId { get; set; }
        public uint UserId { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// After deserialization through System.Text.Json this holds a JsonElement, not the
        /// original object type.
        /// </summary>
        public object Param { get; set; }
    }

    /// <summary>
    /// サーバーとやり取りするメッセージ ( JSON )
    /// </summary>
    internal class NpVrmpMessage : NpChatMessage
    {
        /// <summary>
        /// The web serializer defaults camel-case these names, so Command is written as "command".
        /// </summary>
        public string Command { get; set; }
        public int Code { get; set; }
        public string RoomName { get; set; }
        public byte Type { get; set; }
        public int Limit { get; set; }
        public bool NgCheck { get; set; }
        public uint[] Users { get; set; }
        public NpChatRoom Room { get; set; }
        public NpChatRoom[] Rooms { get; set; }
        public NpChatMessage[] Log { get; set; }
    }
}
