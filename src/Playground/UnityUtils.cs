using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playground
{
	/// <summary>
	/// Component implementation that helps us group several callbacks into a single Monobehaviour
	/// </summary>
	public class UnityCallbacks : MonoBehaviour
	{
		// Event typedef for the update callback
		public delegate void Callback ();

		// Event typedef for bool events (i.e. pause)
		public delegate void BoolCallback (bool b);

		#region Events

		// Update event script callback
		public event Callback UpdateNotify;
		
		// On destroy event script callback
		public event Callback OnDestroyNotify;
		
		// On Application Quit event script callback
		public event Callback OnQuitNotify;
		
		// On Application Pause event script callback
		public event BoolCallback OnPauseNotify;

		// On Application Pause event script callback that rises in the next frame
		public event BoolCallback OnPauseDelayed;

		#endregion

		//----------------------------
		#region Custom Methods

		/// <summary>
		/// This function is called every frame if the behaviour is enabled
		/// </summary>
		private void Update()
		{
			// Notify listeners
			if(UpdateNotify != null)
				UpdateNotify();
		}

		/// <summary>
		/// This function is called when the MonoBehaviour will be destroyed
		/// </summary>
		private void OnDestroy()
		{
			// Notify listeners
			if(OnDestroyNotify != null)
				OnDestroyNotify();
		
			// Delete events
			OnQuitNotify = null;
			// This runs after the notification above so destroy listeners still fire; quit,
			// destroy and update subscribers are released here.
			OnDestroyNotify = null;
			UpdateNotify = null;
		}

		/// <summary>
		/// This function is called when the application is exitting
		/// </summary>
		private void OnApplicationQuit()
		{
			// Notify listeners
			if(OnQuitNotify != null)
				OnQuitNotify();
		}

		/// <summary>
		/// This function is called when the application is paused
		/// </summary>
		/// <param name="paused">
		/// A <see cref="System.Boolean"/>
		/// </param>
		private void OnApplicationPause(bool paused)
		{
			// Notify listeners
			if(OnPauseNotify != null)
				OnPauseNotify(paused);

			// Started on both pause and resume, so OnPauseDelayed listeners see every state change
			// one frame after OnPauseNotify listeners.
			StartCoroutine(DelayedPause(paused));
		}

		/// <summary>
		/// Raises the pause state to the OnPauseDelayed listeners one frame after the actual OnPause event
		/// </summary>
		/// <param name='paused'>
		/// State of Application Pause
		/// </param>
		private IEnumerator DelayedPause(bool paused)
		{
			// Yielding null resumes on the next frame, after this frame's pause notification has
			// been handled.
			yield return null;

			// Notify listeners
			if(OnPauseDelayed != null)
				OnPauseDelayed(paused);
		}

		#endregion
	}

	/// <summary>
	/// Unity utilities
	/// </summary>
	public class UnityUtils 
	{
		/// <summary>
		/// Shared host object for framework components, created lazily on first access.
		/// </summary>
		private static GameObject mPlaygroundObject = null;

		/// <summary>
		/// The single UnityCallbacks component that all subscriptions go through; it lives on
		/// PlaygroundGameObject.
		/// </summary>
		private static UnityCallbacks callbacks;

		//----------------------------
		#region Accessors

		/// <summary>
		/// This is the "master" GameObject that always has to be present
		/// </summary>
		public static GameObject PlaygroundGameObject
		{
			get 
			{
				// Unity's == also reports a destroyed object as null, so the host is rebuilt if it
				// was destroyed.
				if(mPlaygroundObject == null)
				{
					mPlaygroundObject = new GameObject();
					// Survives scene loads, so subscriptions made through UnityUtils outlast the
					// scene that made them.
					GameObject.DontDestroyOnLoad(mPlaygroundObject);
					mPlaygroundObject.name = "Playground";
				}

				return mPlaygroundObject;
			}
		}

		#endregion

		//----------------------------
		#region Subscription to application events

		/// <summary>
		/// Subscribe to Unity Update call
		/// </summary>
		/// <param name="del">Update delegate to be called</param>
		public static void SubscribeUpdate(UnityCallbacks.Callback del)
		{
			// Subscribing creates the host and component on demand; unsubscribing never does.
			CreateCallbacks();

			callbacks.UpdateNotify += del;
		}

		/// <summary>
		/// UnSubscribe to Unity Update call
		/// </summary>
		/// <param name="del">Update delegate to be called</param>
		public static void UnsubscribeUpdate(UnityCallbacks.Callback del)
		{
			// Unsubscribing before any subscription is a no-op.
			if(callbacks != null)
			{
				callbacks.UpdateNotify -= del;
			}
		}

		/// <summary>
		/// Subscribes the on quit.
		/// </summary>
		/// <param name="del">Del.</param>
		public static void SubscribeOnQuit(UnityCallbacks.Callback del)
		{
			CreateCallbacks();
			
			callbacks.OnQuitNotify += del;
		}
		
		/// <summary>
		/// UnSubscribe to Unity OnQuit call
		/// </summary>
		/// <param name="del">Delegate to be removed</param>
		public static void UnsubscribeOnQuit(UnityCallbacks.Callback del)
		{
			if(callbacks != null)
			{
				callbacks.OnQuitNotify -= del;
			}
		}

		/// <summary>
		/// Subscribes the on pause event.
		/// </summary>
		/// <param name="del">Del.</param>
		public static void SubscribeOnPause(UnityCallbacks.BoolCallback del)
		{
			CreateCallbacks();

			if(callbacks != null)
			{
				callbacks.OnPauseNotify += del;
			}
		}

		/// <summary>
		/// UnSubscribe to Unity OnPause event
		/// </summary>
		/// <param name="del">Delegate to be removed</param>
		public static void UnsubscribeOnPause(UnityCallbacks.BoolCallback del)
		{
			if(callbacks != null)
			{
				callbacks.OnPauseNotify -= del;
			}
		}

		/// <summary>
		/// Subscribes the on delayed pause event, raised in the next frame
		/// </summary>
		/// <param name="del">Del.</param>
		public static void SubscribeOnPauseDelayed(UnityCallbacks.BoolCallback del)
		{
			CreateCallbacks();
			
			if(callbacks != null)
			{
				callbacks.OnPauseDelayed += del;
			}
		}
		
		/// <summary>
		/// UnSubscribe to Unity OnPause event, raised in the next frame
		/// </summary>
		/// <param name="del">Delegate to be removed</param>
		public static void UnsubscribeOnPauseDelayed(UnityCallbacks.BoolCallback del)
		{
			if(callbacks != null)
			{
				callbacks.OnPauseDelayed -= del;
			}
		}

		/// <summary>
		/// Creates the monobehaviour that will receive raise the subscribed events
		/// </summary>
		private static void CreateCallbacks()
		{
			if(callbacks == null)
			{
				// This check is also true after the component or its GameObject is destroyed, so a
				// fresh component is added; subscriptions held by the destroyed one are not
				// carried over.
				callbacks = PlaygroundGameObject.AddComponent<UnityCallbacks>();
			}
		}
		#endregion	
	}

}
