/*
 * Wraps the shared NpCloudSystem.Instance singleton behind a disposable object that forwards every
 * call to it or to its Vrmp member. The constructor hands the listener and optional debug log to
 * the singleton. One dispose bit in mBitCode gates the calls. Connect, Disconnect and FindUser
 * throw ObjectDisposedException once the bit is set, while Update, Resume and Suspend just return.
 * Disposing, whether explicit or from the finalizer, calls NpCloudSystem.DeleteInstance and then
 * sets the bit.
 */
using System;
using System.Collections.Generic;
using Valvador.Common.Exception;
using Valvador.Common.Log;

namespace Valvador.Cloud
{
    /// <summary>
    /// クラウド処理クラス
    /// </summary>
    public class NpCloud : IDisposable
    {
		//	BITコード通知定義
		private const byte	BIT_CODE_NONE			= 0x00;								//!< NONE
		/// <summary>
		/// This is the only bit in use: Dispose(bool) sets it, IsDispose and IsDisposeFlg test it,
		/// and nothing clears it.
		/// </summary>
		private const byte	BIT_CODE_DISPOSE		= 0x01;								//!< 破棄済み

        /// <summary>
        /// プライベートメンバ
        /// </summary>
		private byte				mBitCode;					//!< BITコード
		/// <summary>
		/// Kept so Disconnect can report errors to the same listener that was handed to the
		/// singleton.
		/// </summary>
		private INpCloud	mListener;					//!< リスナー

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="listener">リスナー</param>
        public NpCloud(INpCloud listener, INpDebugLog debugtLog = null)
        {
            //	設定値適用
			mListener = listener;

            //	ネットワークモジュール
            NpCloudSystem.Instance.SetListener(listener, debugtLog);
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        /// <remarks>
        /// マネージリソースはすでに破棄されているので、アンマネージドリソースの破棄処理を記述する
        /// </remarks>
        ~NpCloud()
        {
            // The finalizer path passes false, so DeleteInstance is told the release did not come
            // from an explicit Dispose call.
            Dispose(false);
        }

        /// <summary>
        /// サーバーPING送信間隔時間
        /// </summary>
        public int PingIntervalTime
        {
            // Write-only, and it forwards straight to Vrmp with no dispose check, so it is not
            // blocked after disposal.
            set
            {
                NpCloudSystem.Instance.Vrmp.PingIntervalTime = value;
            }
        }

        /// <summary>
        /// サーバー接続
        /// </summary>
        /// <param name="url">サーバーURL</param>
        /// <param name="uid">ユーザーID</param>
        public void Connect(string url, uint uid, Dictionary<string, object> header = null)
        {
            IsDispose();
            NpCloudSystem.Instance.Connect(url, uid, header);
        }


        /// <summary>
        /// サーバー接続解除
        /// </summary>
        public void Disconnect()
        {
            IsDispose();

            // When not active, the error is reported to the listener with code 0x320 instead of
            // being thrown, and Vrmp.Disconnect is skipped.
            if(NpCloudSystem.Instance.Active == false)
            {
                mListener.OnException(new NpException(0x320));
                return;
            }

            NpCloudSystem.Instance.Vrmp.Disconnect();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update()
        {
            // Returns quietly instead of throwing, so a caller that keeps calling Update after
            // disposal does nothing.
            if(IsDisposeFlg() == true)
            {
                return;
            }

            NpCloudSystem.Instance.Update();
        }


        /// <summary>
        /// 起動
        /// </summary>
        public void Resume()
        {
            if(IsDisposeFlg() == true)
            {
                return;
            }

            NpCloudSystem.Instance.Resume();
        }
        /// <summary>
        /// 一時停止
        /// </summary>
        public void Suspend()
        {
            if(IsDisposeFlg() == true)
            {
                return;
            }

            NpCloudSystem.Instance.Suspend();
        }

        /// <summary>
        /// ユーザー検索
        /// </summary>
        public void FindUser(string roomId)
        {
            IsDispose();
            NpCloudSystem.Instance.Vrmp.FindUser(roomId);
        }


        /// <summary>
        /// Dispose実処理
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            //	マネージリソースの解放
            if (disposing)
            {
            }

            // Runs on both the explicit and the finalizer path; a second explicit Dispose reaches
            // it again, because the flag is not checked here.
            NpCloudSystem.DeleteInstance(disposing);

            //	解放処理済みフラグON
            mBitCode |= BIT_CODE_DISPOSE;

        }

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // Suppressed before the release so the finalizer will not run Dispose(false) a second
            // time.
            GC.SuppressFinalize(this);

            Dispose(true);
        }

        /// <summary>
        /// IDispose後のコールバックされないAPI呼び出しに対して行う処理を追加
        /// </summary>
        private void IsDispose()
        {
            if((mBitCode & BIT_CODE_DISPOSE) != 0)
            {
                throw new ObjectDisposedException("NpCloud");
            }
        }
        /// <summary>
        /// IDispose後そのままリターン処理を行う場合のチェック関数
        /// </summary>
        /// <returns>破棄済みの場合"true"が返る</returns>
        private bool IsDisposeFlg()
        {
            // True when the dispose bit is set: for mBitCode 0x01, 0x01 & 0x01 is 1, which is
            // non-zero, so it returns true.
            return (((mBitCode & BIT_CODE_DISPOSE) == 0) ? false : true);
        }
    }
}
