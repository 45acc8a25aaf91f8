/*
 * Exposes static wrappers over UnityEngine.Input that return plain values, under the class tag
 * "UnityInput". Mouse position comes back as an x, y float array marked CpLuaMultiReturn. Touch
 * data is copied field by field into new CpLuaTouch objects, one per call.
 */
namespace SELLEVIK.Chopin.Script {
	[CpLuaClass( "UnityInput" )]
	public class CpLuaInput {
		
		// ボタンが押された/押されている
		public static bool GetButton( string button_name ) {
			return UnityEngine.Input.GetButton( button_name );
		}
		
		// ボタンが押された
		public static bool GetButtonDown( string button_name ) {
			return UnityEngine.Input.GetButtonDown( button_name );
		}
		
		// ボタンが離された
		public static bool GetButtonUp( string button_name ) {
			return UnityEngine.Input.GetButtonUp( button_name );
		}
		
		// キーの押下を返す
		public static bool GetKey( string key_name ) {
			return UnityEngine.Input.GetKey( key_name );
		}

		// キーが押された
		public static bool GetKeyDown( string key_name ) {
			return UnityEngine.Input.GetKeyDown( key_name );
		}

		// キーが離された
		public static bool GetKeyUp( string key_name ) {
			return UnityEngine.Input.GetKeyUp( key_name );
		}

		// マウスボタンの押下を返す
		public static bool GetMouseButton( int button_num ) {
			return UnityEngine.Input.GetMouseButton( button_num );
		}

		// マウスボタンが押された
		public static bool GetMouseButtonDown( int button_num ) {
			return UnityEngine.Input.GetMouseButtonDown( button_num );
		}

		// マウスボタンが離された
		public static bool GetMouseButtonUp( int button_num ) {
			return UnityEngine.Input.GetMouseButtonUp( button_num );
		}

		// 軸の状態を返す
		public static float GetAxis( string axis_name ) {
			return UnityEngine.Input.GetAxis( axis_name );
		}

		// 何かがおされた
		public static bool GetAnyKey() {
			return UnityEngine.Input.anyKey;
		}
		/// <summary>
		/// True only in the frame when a key or mouse button is first pressed.
		/// </summary>
		public static bool GetAnyKeyDown() {
			return UnityEngine.Input.anyKeyDown;
		}

		// マウス座標を取得
		[CpLuaMultiReturn]
		public static float[] GetMousePosition() {
			// mousePosition is in pixels with z always 0, so only x and y are returned; a cursor
			// at 320, 240 gives { 320, 240 }.
			var vec = UnityEngine.Input.mousePosition;
			return new float[] { vec.x , vec.y };
		}

		// タッチの数を返す
		public static int GetTouchCount() {
			return UnityEngine.Input.touchCount;
		}
		// 指定したタッチの情報を返す
		public static CpLuaTouch GetTouch( int index ) {
			// index must be from 0 to touchCount minus 1, or array indexing throws.
			var touch = UnityEngine.Input.touches[ index];
			CpLuaTouch ret      = new CpLuaTouch();
			ret.DeltaPosition   = touch.deltaPosition;
			ret.DeltaTime       = touch.deltaTime;
			ret.FingerId        = touch.fingerId;
			// The enum cast maps by underlying number, so CpLuaTouch.TouchPhase must keep Unity's
			// TouchPhase numeric values.
			ret.Phase           = (CpLuaTouch.TouchPhase)touch.phase;
			ret.Position        = touch.position;
			ret.TapCount        = touch.tapCount;
			return ret;
		}
		// 全タッチの情報を返す
		public static CpLuaTouch[] GetTouchAll() {

			// With no touches this returns an empty array rather than null.
			CpLuaTouch[] ret = new CpLuaTouch[ UnityEngine.Input.touchCount ];
			for( int i=0; i< UnityEngine.Input.touchCount; ++i) {
				CpLuaTouch lua_touch = new CpLuaTouch();
				var touch   = UnityEngine.Input.touches[ i];
				lua_touch.DeltaPosition   = touch.deltaPosition;
				lua_touch.DeltaTime       = touch.deltaTime;
				lua_touch.FingerId        = touch.fingerId;
				lua_touch.Phase           = (CpLuaTouch.TouchPhase)touch.phase;
				lua_touch.Position        = touch.position;
				lua_touch.TapCount        = touch.tapCount;
				ret[i]                    = lua_touch;
			}
			return ret;
		}
	}
}
