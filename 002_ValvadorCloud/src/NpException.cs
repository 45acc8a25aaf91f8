namespace Valvador.Common.Exception
{
    /// <summary>
    /// クラウド処理の例外 ( 0x320 : 未接続 )
    /// </summary>
    public class NpException : System.Exception
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public int Code { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="code">エラーコード</param>
        public NpException(int code) : base("NpException 0x" + code.ToString("X"))
        {
            Code = code;
        }
    }
}
