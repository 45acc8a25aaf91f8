using Valvador.Common.Exception;

namespace Valvador.Cloud
{
    /// <summary>
    /// クラウド処理のリスナー ( NpCloud.Update の中で呼ばれる )
    /// </summary>
    public interface INpCloud
    {
        /// <summary>
        /// サーバーに接続した
        /// </summary>
        void OnConnect();

        /// <summary>
        /// サーバーとの接続が切れた
        /// </summary>
        void OnDisconnect();

        /// <summary>
        /// ルームにいるユーザーの一覧
        /// </summary>
        void OnFindUser(string roomId, uint[] users);

        /// <summary>
        /// エラー ( サーバーの応答、未接続での要求 )
        /// </summary>
        void OnException(NpException exception);
    }
}
