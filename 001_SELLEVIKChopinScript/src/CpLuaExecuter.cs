/*
 * Runs Lua code on a UniLua state through protected calls and coroutine resumes, using
 * CpLuaStackControl to push C# arguments and read results back as objects. LoadFile leaves a
 * compiled chunk on the stack top, and DoFile passes it straight to CallFunction. CallFunction and
 * CallResume both expect the callable on top. Each call or resume first drains finalize_queue_, so
 * cleanup posted from other threads runs on the thread that uses the state.
 */
using UnityEngine;
using UniLua;
using System;
 
namespace SELLEVIK.Chopin.Script
{
	internal static class CpLuaExecuter
	{
		// ファイナライザから預かった終了処理 ( Lua ステートはファイナライザのスレッドでは触らない )
		private static readonly System.Collections.Concurrent.ConcurrentQueue<Action> finalize_queue_ = new System.Collections.Concurrent.ConcurrentQueue<Action>();
		
		// 終了処理を次の実行まで預ける
		public static void PostFinalize( Action action ) { finalize_queue_.Enqueue( action ); }
		
		// 預かった終了処理を、Lua を実行するスレッドで行う
		private static void RunFinalize()
		{
			Action action;
			while( finalize_queue_.TryDequeue( out action ) ) { action(); }
		}
		
		// ファイルのロード
		public static bool LoadFile( ILuaState lua_state , string file_path , out string error_text )
		{
			// On success the compiled chunk stays on the stack as a function; on failure the error
			// message on top is popped.
			if( lua_state.L_LoadFile( file_path ) != ThreadStatus.LUA_OK )
			{
				error_text = lua_state.ToString( -1 );
				lua_state.Pop( 1 );
				return false;
			}
			error_text = string.Empty;
			return true;
		}
		
		// ファイルの実行（pcall）
		public static bool DoFile( ILuaState lua_state , string file_path , out string error_text , object[] rets , object[] args )
		{
			if( !LoadFile( lua_state , file_path , out error_text ) ) { return false; }
			return CallFunction( lua_state , out error_text , rets , args ); 
		}
		
		// 関数の実行（pcall）
		public static bool CallFunction( ILuaState lua_state , out string error_text , object[] rets , object[] args )
		{
			return CallFunction( lua_state , out error_text , rets , args , false );
		}
		
		// 関数の実行（pcall）
		public static bool CallFunction( ILuaState lua_state , out string error_text , object[] rets , object[] args , bool not_function_remove )
		{
			RunFinalize();
			if( !lua_state.IsFunction( -1 ) ) 
			{ 
				// Without the flag, the value that is not a function is left on the stack.
				if( not_function_remove ) { lua_state.Pop( 1 ); }
				error_text = "Not function"; 
				return false; 
			}
			int arg_num = args != null ? args.Length : 0;
			int ret_num = rets != null ? rets.Length : 0;
			for( int i = 0 ; i < arg_num ; i++ ) { CpLuaStackControl.PushValue( lua_state , args[ i ] ); }
			// Arguments sit above the function in array order, and PCall consumes both. It leaves
			// exactly ret_num results, padding with nil or dropping extras, so a null rets
			// discards all results.
			if( lua_state.PCall( arg_num , ret_num , 0 ) != ThreadStatus.LUA_OK )
			{
				error_text = lua_state.ToString( -1 );
				lua_state.Pop( 1 );
				return false;
			}
			// This is the index of the first result. For example, with top 7 and two results,
			// values are read from 6 and 7 and then popped.
			int stack_top = lua_state.GetTop() - ret_num + 1;
			for( int i = 0 ; i < ret_num ; i++ ) 
			{ 
				rets[ i ] = CpLuaStackControl.ToValue( lua_state , stack_top + i , false ); 
			}
			lua_state.Pop( ret_num ); 
			error_text = string.Empty;
			return true;
		}
		
		// 実行の再開
		public static bool CallResume( ILuaState lua_state , out bool is_resume , out string error_text , object[] rets , object[] args )
		{
			return CallResume( lua_state , out is_resume , out error_text , rets , args , false );
		}
		
		// 実行の再開
		public static bool CallResume( ILuaState lua_state , out bool is_resume , out string error_text , object[] rets , object[] args , bool not_function_remove )
		{
			RunFinalize();
			// A yielded thread resumes without needing a function on top; a fresh start needs one.
			if( lua_state.Status != ThreadStatus.LUA_YIELD && !lua_state.IsFunction( -1 ) )
			{
				if( not_function_remove ) { lua_state.Pop( 1 ); }
				error_text = "Not function";
				is_resume = false;
				return false;
			}
			int arg_num = args != null ? args.Length : 0;
			int ret_num = rets != null ? rets.Length : 0;
			for( int i = 0 ; i < arg_num ; i++ )  { CpLuaStackControl.PushValue( lua_state , args[ i ] ); }
			lua_state.Resume( null , arg_num );
			// On error the message is read into error_text and stays on the stack.
			if( lua_state.Status != ThreadStatus.LUA_OK && lua_state.Status != ThreadStatus.LUA_YIELD )
			{
				error_text = lua_state.ToString( -1 );
				is_resume = false;
				return false;
			}
			int top_index = lua_state.GetTop();
			// Results come from the top ret_num slots, and missing ones become null. For example,
			// top 1 and ret_num 3 give bottom 0, so rets[0] is read from index 1 and the other two
			// are null. Results are not popped.
			int stack_bottom = Math.Max( 0 , lua_state.GetTop() - ret_num );
			for( int i = 0 ; i < ret_num ; i++ ) 
			{ 
				int index = stack_bottom + i;
				if( index < top_index )
				{
					rets[ i ] = CpLuaStackControl.ToValue( lua_state , index + 1 , false );
				}
				else
				{	
					rets[ i ] = null;
				}
			}
			error_text = string.Empty;
			// True means the coroutine yielded again and can be resumed; false means it finished.
			is_resume = ( lua_state.Status == ThreadStatus.LUA_YIELD );
			return true;
		}
	}
}
