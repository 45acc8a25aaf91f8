/*
 * Receives each sent or received JSON text, prefixed with "send" or "receive".
 */
namespace Valvador.Common.Log
{
    /// <summary>
    /// 送受信の内容を書き出すログ
    /// </summary>
    public interface INpDebugLog
    {
        void Log(string message);
    }
}
