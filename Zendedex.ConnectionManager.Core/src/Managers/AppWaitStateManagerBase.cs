using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;

namespace Zendedex.ConnectionManager.Core.Managers
{
	/// <summary>
	/// Base class centralizing the handling of the busy spinner management
	/// The base class does the following:
	/// 1. Activate or deactivate the spinner while ensuring that only a single
	/// activation or deactivation is performed at a time
	/// 2. Manage all requests for activating or deactivation.
	/// 3. Ensure that the state of the spinner is restored based on the last
	/// request.
	/// 4. Also ensure that an activation or deactivation is not enacted on
	/// the platform if the current state is the same as the requested one
	/// </summary>
	public abstract class AppWaitStateManagerBase : IAppWaitStateManager
	{
		/// <summary>
		/// Indicate if the spinner is active or not
		/// </summary>
		private volatile bool _spinnerIsActive;

		/// <summary>
		/// Allow access to some of the methods in a way that will only
		/// allow one user (thread) to access the methods at a time
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

		/// <summary>
		/// List of states for the activation and deactivation of the spinner
		/// </summary>
		private List<WaitStateScope> _requestedSpinnerStates = new List<WaitStateScope>();

		#region Methods to be implemented by the subclasses

		/// <summary>
		/// Platform dependent implementation that do the actual activation
		/// of the spinner
		/// </summary>
		protected abstract Task ActivateAppWaitStateOnTargetPlatform();

		/// <summary>
		/// Platform dependent implementation that do the actual
		/// deactivation of the spinner
		/// </summary>
		protected abstract Task DeactivateAppWaitStateOnTargetPlatform();

		#endregion
		#region IAppWaitStateManager implementation

		/// <summary>
		/// Activate the spinner
		/// </summary>
		public async Task<IWaitStateScope> ActivateAppWaitState()
		{
			// The scope is created before the semaphore is taken, so it holds no shared state. It
			// only becomes visible to other callers once it is added to the list while the
			// semaphore is held.
			var waitStateScope = new 
			WaitStateScope
			{
				IsInWaitState = true
			};

			//Wait on the semaphore a chance to access the controller
			await _semaphore.WaitAsync().ConfigureAwait(false);

			// The platform call comes before the flag is set, so a throwing platform call leaves
			// the flag false and the scope unlisted. The finally block still releases the
			// semaphore, so later callers are not blocked.
			try
			{
				//Indicate that an activation is pending
				if(!_spinnerIsActive)
				{
					//Activate the progress spinner
					await ActivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

					//Bookkeeping. Set the state to the activated one so that if another
					//request to activate comes in, we wont need to talk to the platform
					//to do the activation
					_spinnerIsActive = true;
				}

				//Stash a list of all requets for the activation and deactivation
				_requestedSpinnerStates.Add(waitStateScope);

				//Return the scope
				return waitStateScope;
			}
			finally
			{
				//Release the semaphone
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Deactivate the spinner
		/// </summary>
		public async Task<IWaitStateScope> DeactivateAppWaitState()
		{
			// This works the same way as activation. The new scope is the newest request and so
			// decides the spinner state until it is restored or a later request arrives.
			var waitStateScope = new 
			WaitStateScope
			{
				IsInWaitState = false
			};

			//Wait on the semaphore a chance to access the controller
			await _semaphore.WaitAsync().ConfigureAwait(false);

			// The scope is added even when the spinner was already stopped, because
			// RestoreAppState needs every request in the list to find the newest remaining state.
			try
			{

				//Indicate that a deactivation is pending
				if(_spinnerIsActive)
				{
					//Deactivate the progress spinner
					await DeactivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

					//Bookkeeping. Set the state to the deactivated one so that if another
					//request to deactivate comes in, we wont need to talk to the platform
					//to do the deactivation
					_spinnerIsActive = false;
				}

				//Stash a list of all requets for the activation and deactivation
				_requestedSpinnerStates.Add(waitStateScope);

				//Return the scope
				return waitStateScope;
			}
			finally
			{
				//Release the semaphone
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Activate the spinner given a scope of wait state
		/// </summary>

		public async Task ActivateAppWaitState(IWaitStateScope iscope)
		{
			//Wait on the semaphore a chance to access the controller
			await _semaphore.WaitAsync().ConfigureAwait(false);

			//Cast to a usable concrete type
			var scope = iscope as WaitStateScope;

			// The state change is checked and applied while the semaphore is held. The platform
			// call is awaited inside that region, so requests never overlap and the flag always
			// matches the last completed platform call.
			try
			{
				//Indicate that we wish to activate
				scope.IsInWaitState = true;

				//Only the last request in the list decides the state of the spinner
				var indexOfScope = _requestedSpinnerStates.IndexOf(scope);
				// A scope that is not in the list gives -1, which never equals Count - 1 when the
				// list has items, so the platform is not touched. With an empty list Count - 1 is
				// also -1, so an unlisted scope then drives the spinner.
				if(indexOfScope == _requestedSpinnerStates.Count - 1)
				{
					//Ok as an extra step, we need to check if the spinner is spinning,
					//if not, then it needs to spin
					if(!_spinnerIsActive)
					{
						//Start the spinner
						await ActivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

						//Bookkeeping. Set the state to the activated one so that if another
						//request to activate comes in, we wont need to talk to the platform
						//to do the activation
						_spinnerIsActive = true;
					}
				}
			}
			finally
			{
				//Release the semaphone
				_semaphore.Release();
			}

		}

		/// <summary>
		/// Deactivate the spinner given a scope of wait state
		/// </summary>
		public async Task DeactivateAppWaitState(IWaitStateScope iscope)
		{

			//Wait on the semaphore a chance to access the controller
			await _semaphore.WaitAsync().ConfigureAwait(false);

			//Cast to a usable concrete type
			var scope = iscope as WaitStateScope;

			// The newest scope is the last item in the list, and IndexOf finds it by reference. A
			// scope from another manager, or one already restored, is not found and gives -1.
			try
			{
				//Indicate that we wish to deactivate
				scope.IsInWaitState = false;

				//Only the last request in the list decides the state of the spinner
				var indexOfScope = _requestedSpinnerStates.IndexOf(scope);
				// The scope's flag is changed even when it is not the newest request. The change
				// then waits until the newer requests are restored away and RestoreAppState reads
				// this scope as the last item.
				if(indexOfScope == _requestedSpinnerStates.Count - 1)
				{
					//Ok as an extra step, we need to check if the spinner is spinning,
					//if so, then it needs to stop spinning
					if(_spinnerIsActive)
					{
						//Stop the spinner
						await DeactivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

						//Bookkeeping. Set the state to the deactivated one so that if another
						//request to deactivate comes in, we wont need to talk to the platform
						//to do the deactivation
						_spinnerIsActive = false;
					}
				}
			}
			finally
			{
				//Release the semaphone
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Based on the list of requests for either activate or deactivate the
		/// spinner, restore the state of the spinner using the last item in
		/// the list.
		/// </summary>
		public async Task RestoreAppState(IWaitStateScope iscope)
		{
			//Wait on the semaphore a chance to access the controller
			await _semaphore.WaitAsync().ConfigureAwait(false);

			//Cast to a usable concrete type
			var scope = iscope as WaitStateScope;

			// Removing a scope that is not in the list changes nothing, but the spinner is still
			// brought in line with the newest request. Calling this twice with the same scope is
			// therefore harmless.
			try
			{
				//Remove the given item from the collection
				_requestedSpinnerStates.Remove(scope);

				//Get the count of requests
				var countOfRequests = _requestedSpinnerStates.Count;
				// The newest remaining request wins, not a count of open activations. For example,
				// with requests [on, off, on], removing the last one leaves "off" as the newest,
				// so the spinner stops even though an "on" request is still listed.
				if(countOfRequests > 0)
				{
					//Get the last item from the list
					scope = _requestedSpinnerStates[countOfRequests - 1];
					
					//If the state is to show the indicate to the spinner that it needs
					//to spin
					if(scope.IsInWaitState)
					{
						//Ok as an extra step, we need to check if the spinner is spinning,
						//if not, then it needs to spin
						if(!_spinnerIsActive)
						{
							//Start the spinner
							await ActivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

							//Bookkeeping. Set the state to the activated one so that if another
							//request to activate comes in, we wont need to talk to the platform
							//to do the activation
							_spinnerIsActive = true;
						}


					}
					else
					{
						//Ok as an extra step, we need to check if the spinner is spinning,
						//if so, then it needs to stop spinning
						if(_spinnerIsActive)
						{
							//Stop the spinner
							await DeactivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

							//Bookkeeping. Set the state to the deactivated one so that if another
							//request to deactivate comes in, we wont need to talk to the platform
							//to do the deactivation
							_spinnerIsActive = false;
						}
					}
				}
				else
				{
					//Restore the state to the deactivated one if there are no items in the collection
					//Ok as an extra step, we need to check if the spinner is spinning,
					//if so, then it needs to stop spinning
					if(_spinnerIsActive)
					{
						//Stop the spinner
						await DeactivateAppWaitStateOnTargetPlatform().ConfigureAwait(false);

						//Bookkeeping. Set the state to the deactivated one so that if another
						//request to deactivate comes in, we wont need to talk to the platform
						//to do the deactivation
						_spinnerIsActive = false;
					}
				}
			}
			finally
			{
				//Release the semaphone
				_semaphore.Release();
			}

		}

		#endregion
	}
}
