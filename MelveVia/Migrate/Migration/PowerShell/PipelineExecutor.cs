/*
 * Runs one PowerShell command asynchronously on a runspace and passes its output, errors and
 * end-of-data signal to subscribers on the thread behind an ISynchronizeInvoke. The constructor
 * builds the pipeline, appending Out-Default when the command lacks it, and hooks the output and
 * error DataReady events. Those handlers read without blocking, then marshal the internal handlers
 * through InvokeCallback and wait for them. The internal handlers forward to the public events,
 * whose handler lists are updated with compare-and-swap loops. Start launches the pipeline once;
 * Stop sets a done event that releases any waiting callback before stopping the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace MelveVia.Migrate.Migration.PowerShell;

public class PipelineExecutor
{
	public delegate void DataReadyDelegate(PipelineExecutor sender, ICollection<PSObject> data);
	public delegate void ErrorReadyDelegate(PipelineExecutor sender, ICollection<object> data);
	public delegate void DataEndDelegate(PipelineExecutor sender);

	private DataReadyDelegate _dataReadyCallback;
	private DataEndDelegate _dataEndCallback;
	private ErrorReadyDelegate _errorReadyCallback;

	private ISynchronizeInvoke _invoker;
    private Pipeline _pipe;

	private readonly DataReadyDelegate _internalDataReady;
	private readonly DataEndDelegate _internalDataEnd;
	private readonly ErrorReadyDelegate _internalErrorReady;
	private readonly ManualResetEvent _doneEvent;

	/// <summary>
	/// Slot 0 is replaced with each callback's async handle; slot 1 is the done event, so a wait
	/// ends when either the callback completes or Stop is called.
	/// </summary>
	private readonly WaitHandle[] _waitHandles;

	public PipelineExecutor(Runspace runSpace, ISynchronizeInvoke invoker,string command)
	{			
		_invoker = invoker;

		_internalDataReady += PipelineExecutor_InternalDataReady;
		_internalDataEnd += PipelineExecutor_InternalDataEnd;
		_internalErrorReady += PipelineExecutor_InternalErrorReady;

		_doneEvent = new ManualResetEvent(false);
		_waitHandles = new WaitHandle[]{null, _doneEvent};

		_pipe = runSpace.CreatePipeline(command);
        // The check is a case-insensitive text search for "| Out-Default" with that exact spacing;
        // any other spelling gets a second Out-Default appended.
        if (command.IndexOf("| Out-Default", StringComparison.InvariantCultureIgnoreCase) == -1)
        {
            // Add the default outputter to the end of the pipe
            Command cmd = new Command("Out-Default");
            _pipe.Commands.Add(cmd);
        }
		
		_pipe.Output.DataReady += Output_DataReady;
		// Errors are delivered through the same marshalled, blocking path as output data.
		_pipe.Error.DataReady += (sender, args) =>
		{
			Collection<object> data = _pipe.Error.NonBlockingRead();
			if (data.Count > 0)
			{
				InvokeCallback(_internalErrorReady, new object[] { this, data });
			}
		};
	}

	public Pipeline Pipeline 
	{
		get 
		{
			return _pipe ;
		}
	}

	public event DataReadyDelegate OnDataReady
	{
		add
		{
			DataReadyDelegate prevHandler;
			DataReadyDelegate currHandler = _dataReadyCallback;

			// Lock-free add: the combined delegate is stored only if the field still holds the
			// value it was built from, otherwise the loop retries with the newer value, so
			// concurrent subscriptions are not lost.
			do
			{
				prevHandler = currHandler;
				DataReadyDelegate newHandler = (DataReadyDelegate)Delegate.Combine(prevHandler, value);
				currHandler = Interlocked.CompareExchange(ref _dataReadyCallback, newHandler, prevHandler);
			}
			while (currHandler != prevHandler);
		}
		remove
		{
			DataReadyDelegate prevHandler;
			DataReadyDelegate currHandler = _dataReadyCallback;

			do
			{
				prevHandler = currHandler;
				DataReadyDelegate newHandler = (DataReadyDelegate)Delegate.Remove(prevHandler, value);
				currHandler = Interlocked.CompareExchange(ref _dataReadyCallback, newHandler, prevHandler);
			}
			while (currHandler != prevHandler);
		}
	}

	public event DataEndDelegate OnDataEnd
	{
		add
		{
			DataEndDelegate prevHandler;
			DataEndDelegate currHandler = _dataEndCallback;

			do
			{
				prevHandler = currHandler;
				DataEndDelegate newHandler = (DataEndDelegate)Delegate.Combine(prevHandler, value);
				currHandler = Interlocked.CompareExchange(ref _dataEndCallback, newHandler, prevHandler);
			}
			while (currHandler != prevHandler);
		}
		remove
		{
			DataEndDelegate prevHandler;
			DataEndDelegate currHandler = _dataEndCallback;

			do
			{
				prevHandler = currHandler;
				DataEndDelegate newHandler = (DataEndDelegate)Delegate.Remove(prevHandler, value);
				currHandler = Interlocked.CompareExchange(ref _dataEndCallback, newHandler, prevHandler);
			}
			while (currHandler != prevHandler);
		}
	}

	public event ErrorReadyDelegate OnErrorReady
	{
		add
		{
			ErrorReadyDelegate prevHandler;
			ErrorReadyDelegate currHandler = _errorReadyCallback;

			do
			{
				prevHandler = currHandler;
				ErrorReadyDelegate newHandler = (ErrorReadyDelegate)Delegate.Combine(prevHandler, value);
				currHandler = Interlocked.CompareExchange(ref _errorReadyCallback, newHandler, prevHandler);
			}
			while (currHandler != prevHandler);
		}
		remove
		{
			ErrorReadyDelegate prevHandler;
			ErrorReadyDelegate currHandler = _errorReadyCallback;

			do
			{
				prevHandler = currHandler;
				ErrorReadyDelegate newHandler = (ErrorReadyDelegate)Delegate.Remove(prevHandler, value);
				currHandler = Interlocked.CompareExchange(ref _errorReadyCallback, newHandler, prevHandler);
			}
			while (currHandler != prevHandler);
		}
	}

    public void Start()
	{
		// A pipeline can be invoked only once, so later calls return without doing anything.
		if (_pipe.PipelineStateInfo.State != PipelineState.NotStarted)
		{
			return;
		}

		// Closing input first lets the command run without waiting for pipeline input.
		_pipe.Input.Close();					
		_pipe.InvokeAsync();			
	}

	public void Stop()
	{
        // Setting the done event first releases any pipeline thread waiting in InvokeCallback, so
        // it is not left blocked on the invoker while the pipeline stops; the event stays set
        // afterwards.
        _doneEvent.Set(); 
		_pipe.Stop();
	}

	/// <summary>
	/// Blocks the calling pipeline thread until the invoker has run the handler; WaitAny returns 0
	/// when the handler finished, giving EndInvoke's result, and 1 once Stop has set the done
	/// event, giving null.
	/// </summary>
	private object InvokeCallback(Delegate handler, object[] args)
	{            
		IAsyncResult result = _invoker.BeginInvoke(handler, args);

		_waitHandles[0] = result.AsyncWaitHandle;

		if (WaitHandle.WaitAny(_waitHandles) != 0)
		{
			return null;
		}

		return _invoker.EndInvoke(result);
	}

	private void Output_DataReady(object obj, EventArgs args)
	{
		Collection<PSObject> data = _pipe.Output.NonBlockingRead();
		// The data batch is delivered before the end-of-pipeline check, so subscribers see the
		// last output before OnDataEnd.
		if (data.Count > 0)
		{
			InvokeCallback(_internalDataReady, new object[] { this, data });
		}

		if (_pipe.Output.EndOfPipeline)
		{
			InvokeCallback(_internalDataEnd, new object[] { this });
		}
	}

	private void PipelineExecutor_InternalDataReady(PipelineExecutor sender, ICollection<PSObject> data)
	{
		// The field is copied to a local so a concurrent remove cannot make it null between the
		// check and the call.
		DataReadyDelegate callback = _dataReadyCallback;
		if (callback != null)
			callback(sender, data);
	}

	private void PipelineExecutor_InternalDataEnd(PipelineExecutor sender)
	{
		DataEndDelegate callback = _dataEndCallback;
		if (callback != null)
			callback(sender);
	}

	private void PipelineExecutor_InternalErrorReady(PipelineExecutor sender, ICollection<object> data)
	{
		ErrorReadyDelegate callback = _errorReadyCallback;
		if (callback != null)
			callback(sender, data);
	}
}
