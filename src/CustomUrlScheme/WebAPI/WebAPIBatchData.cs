/*
 * Drives a signing batch: the constructor reads batch-level settings from the batch element, and
 * DownloadInput fetches the batch instruction XML and keeps a bounded queue of tasks downloaded
 * ahead. A consumer calls GetNextTask to peek at the head task, processes it, then calls
 * ReleaseTask, which dequeues it, records its result and downloads one more definition so the
 * queue refills up to its capacity. DownloadTaskData is the only place that advances the download
 * index and enqueues, and it runs under a lock on the queue. GetOverallResult folds the recorded
 * per-task results into one batch result, while cancellation, termination and
 * substitute-certificate flags are set by callers and read back through properties.
 */
using SBCustomCertStorage;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Constants.CustomUrlScheme;
using LTDClient.Core.ClassExtensions;

namespace LTDClient.Core.CustomUrlScheme.WebAPI
{
    public class WebAPIBatchData : WebAPISigningData
	{
		public delegate void BatchInputXMLObtained();
		public delegate void TaskDownloadedHandler(object sender, WebAPITask task);
		public delegate void TaskLoadingStart(WebAPIBatchData sender, WebAPIData data);
		public delegate void TaskLoadingEnd(WebAPIBatchData sender, WebAPIData data);

		public const bool CERTIFICATE_SUBSTITUTION_SUPPORTED = true;

		private bool mCached = false;
		/// <summary>
		/// Maximum number of tasks held in the preload queue; it stays 1 unless the constructor
		/// finds the batch cached.
		/// </summary>
		private readonly int mParallelDownloadQueueCapacity = 1;
		/// <summary>
		/// Zero-based index into BatchTasksSequenceDefinition of the last definition taken for
		/// download; -1 before any, so the next one to fetch is this plus one.
		/// </summary>
		private int mParallelDownloadIndex = -1;
		/// <summary>
		/// Advanced by each GetNextTask call that finds a queued task; -1 until the first, and
		/// ReleaseTask does nothing while it is negative.
		/// </summary>
		private int mNextTaskIndex = -1;
		private bool mCancelled = false;
		private ePinCacheMode mPinCacheMode = ePinCacheMode.InstanceBased;
		private bool mPinCacheModeExplicit = false;
		public WebAPIVisualTextData VisualTextData;
		public WebAPIVisualParams VisualParams;
		public WebAPICFSOFirstSignatureAttributes CFSOFirstSignatureAttributes;
		public string ImageSource;
		public WebAPIVisualData.eImageType ImageType;
		private string mImageFileName;
		private WebAPIDetailedResult mTerminationResult = WebAPIDetailedResult.BatchFailedToProcess;
		private bool mSigningConfirmed;
		private eBatchConfirmationMode mConfirmationMode;
		private bool mSignEmptyField;
		/// <summary>
		/// When true, the next enqueued task raises OnTaskDownloaded and clears this flag, so the
		/// event fires once until ReportProcessingAvailable sets it again.
		/// </summary>
		private bool mReportProcessingAvailable = true;
		/// <summary>
		/// Tasks downloaded ahead and waiting to be processed, in the order they are to be processed.
		/// </summary>
		private ConcurrentQueue<WebAPITask> BatchTasksPreload;
		private List<XmlElement> BatchTasksSequenceDefinition;
		/// <summary>
		/// Task ID and detailed result of each released task, in release order; read by
		/// GetOverallResult.
		/// </summary>
		private List<KeyValuePair<string, WebAPIDetailedResult>> BatchTaskResults;
		private bool mWaitingForSubstituteCertificate = false;

		public event TaskDownloadedHandler OnTaskDownloaded = null;
		public BatchInputXMLObtained OnBatchInputXMLObtained = null;
		public TaskLoadingStart OnTaskLoadingStart = null;
		public TaskLoadingEnd OnTaskLoadingEnd = null;

		private bool mTerminationRequested = false;

		public WebAPIBatchData(XmlElement task, bool isPartOfBatch, WebAPIBatchData parent) : base(task, isPartOfBatch, parent)
		{
			SignEmptyField = false;
			ParseInput();

			// The presence of the cache tag alone marks the batch cached and enables a larger
			// download queue.
			Cached = task.GetFirstChildWithName(Constants.BatchXmlTags.CACHE_TAG) != null;
			if (Cached)
			{
				Log("autoload and cached batch");
				// The machine-wide registry value wins; the per-user value is read only when the
				// machine value is absent (-1). Any result not above zero falls back to 5, e.g. a
				// stored 0 gives a capacity of 5 and a stored 3 gives 3.
				int attemptedParallelDownload = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.Machine.SIGNER, Constants.Registry.ValueNames.SIGNER_PREFERRED_PARALLEL_DOWNLOADS_CAPACITY, -1);
				if (attemptedParallelDownload == -1)
				{
					attemptedParallelDownload = (int)Util.Registry_GetValue_Safe(Constants.Registry.Keys.User.SIGNER, Constants.Registry.ValueNames.SIGNER_PREFERRED_PARALLEL_DOWNLOADS_CAPACITY, -1);
				}
				mParallelDownloadQueueCapacity = attemptedParallelDownload > 0 ? attemptedParallelDownload : 5;
			}
			Logger.Log(string.Format("* The Mediator has configured parallel download pipeline for {0} items.", mParallelDownloadQueueCapacity), Logger.Verbosity.DEFAULT);
			BatchTasksPreload = new ConcurrentQueue<WebAPITask>();
			BatchTaskResults = new List<KeyValuePair<string, WebAPIDetailedResult>>();

			XmlElement imageTag = task.GetFirstChildWithName(Constants.BatchXmlTags.IMAGE_TAG);
			if (imageTag != null)
			{
				try
				{
					ImageType = WebAPIVisualData.ParseImageType(imageTag.GetAttribute("type"), ImageSource);
					if (ImageType != WebAPIVisualData.eImageType.None)
					{
						// The image content is base64 text, decoded only when the type is
						// recognised.
						ImageSource = Base64ToString(imageTag.InnerText);
					}
				}
				catch (Exception)
				{
					//this will happen when the invalid Image type is not recognized
				}
			}
			Log($"Image type: {ImageType}, source: {Util.StringValueOrNullStr(ImageSource)}");
			// Runs after ImageType and ImageSource are set, since it copies or downloads based on
			// them.
			DownloadImageFileIfNeeded();
			XmlNodeList fieldNodes = task.GetElementsByTagName(Constants.BatchXmlTags.FIELD_TAG);
			// GetElementsByTagName searches all descendants, so a field tag anywhere under the
			// batch element enables this.
			SignEmptyField = fieldNodes != null && fieldNodes.Count > 0;
			if (SignEmptyField)
			{
				Log("SignEmptyField");
			}


			XmlElement visualText = task.GetFirstChildWithName(Constants.BatchXmlTags.VISUAL_TEXT_TAG);
			if (visualText != null)
			{
				VisualTextData = new WebAPIVisualTextData(visualText);
			}

			XmlElement visualParams = task.GetFirstChildWithName(Constants.BatchXmlTags.VISUAL_PARAMS_TAG);
			if (visualParams != null)
			{
				SetVisualParams(new WebAPIVisualParams(visualParams));
			}

            // With the first-signature attributes tag in this special mode, the batch needs no
            // confirmation and counts as already confirmed.
            if (task.GetFirstChildWithName(Constants.BatchXmlTags.CFSO_FIRST_SIGNATURE_ATTRIBUTES_TAG) != null && Common.SpecMode == SpecialMode.ZENSAVIK)
			{
				ConfirmationMode = eBatchConfirmationMode.None;
				SetSigningConfirmed(true);
			}
			else
			{
				fieldNodes = task.GetElementsByTagName(Constants.BatchXmlTags.CONFIRMATION_TAG);
				if (fieldNodes != null)
				{
					
					// Only exactly one confirmation tag selects a mode; with none or several,
					// ConfirmationMode keeps its default value. A mode attribute equal to the
					// per-batch value, ignoring case, switches to asking the user.
					if (fieldNodes.Count == 1)
					{
						ConfirmationMode = eBatchConfirmationMode.FirstOnly_UseFirst;
						string attemptedValue = ((XmlElement)fieldNodes[0]).GetAttribute(Constants.BatchXmlTags.CONFIRMATION_MODE_ATTR);
						if (StringExtension.EqualsIgnoreCase(Constants.BatchXmlTags.CONFIRMATION_PER_BATCH_VAL, attemptedValue))
						{
							ConfirmationMode = eBatchConfirmationMode.FirstOnly_AskUser;
						}
					}
				}
			}
			Log($"XML Confirmation tags: {ConfirmationMode}");
			fieldNodes = task.GetElementsByTagName(WebAPIData.PIN_CACHE_MODE_ELEMENT);
			if (fieldNodes != null)
			{
				if (fieldNodes.Count > 0)
				{
					// Parsing ignores case and reads only the first element; an unparsable value
					// leaves InstanceBased with the explicit flag off.
					if (Enum.TryParse(((XmlElement)fieldNodes[0]).GetAttribute(WebAPIData.PIN_CACHE_MODE_ATTIRIBUTE), true, out ePinCacheMode parsed))
					{
						PinCacheMode = parsed;
						PinCacheModeExplicit = true;
					}
				}
			}
			if (NoGUIRequested)
			{
				CheckNoGUICompliance();
			}
		}


		public bool Cached
		{
			get => mCached; private set { mCached = value; }
		}

		/// <summary>
		/// Number of Tasks to process
		/// </summary>
		public int TotalTaskCount
		{
			get
			{
				// 0 until DownloadInput has built the definition list.
				return BatchTasksSequenceDefinition?.Count ?? 0;
			}
		}

		/// <summary>
		/// True while tasks remain to be handed out: with 3 tasks, mNextTaskIndex reaches 2 on the
		/// third successful GetNextTask and this turns false.
		/// </summary>
		public bool IsDownloading => mNextTaskIndex < (TotalTaskCount - 1);


		public bool Cancelled { get => mCancelled; private set => mCancelled = value; }

		

		public bool SigningConfirmed { get => mSigningConfirmed; private set => mSigningConfirmed = value; }

		public eBatchConfirmationMode ConfirmationMode { get => mConfirmationMode; private set => mConfirmationMode = value; }
		public bool SignEmptyField { get => mSignEmptyField; private set => mSignEmptyField = value; }
		public ePinCacheMode PinCacheMode { get => mPinCacheMode; private set => mPinCacheMode = value; }
		public bool PinCacheModeExplicit { get => mPinCacheModeExplicit; private set => mPinCacheModeExplicit = value; }
		public bool TerminationRequested { get => mTerminationRequested; private set => mTerminationRequested = value; }
		public WebAPIDetailedResult TerminationResult { get => mTerminationResult; private set => mTerminationResult = value; }

		#region "Download"
        
		private void DownloadImageFileIfNeeded()
		{
			// A new GUID-based temp name is built on each call, keeping the extension of
			// ImageSource.
			string imageFileName = Util.GetTempFile(Util.CreateGUIDString(), Util.ExtractExtension(ImageSource));
			// On a failure in either branch mImageFileName becomes null, which
			// GetProcessedImageLocalFile then returns; for a URL that yields no data it stays as
			// it was.
			if (ImageType == WebAPIVisualData.eImageType.Local)
			{
				try
				{
					Log("Copy image file to memory");
					File.Copy(ImageSource, imageFileName, true);
					mImageFileName = imageFileName;
				} catch (Exception e)
				{
					Log("Error downloading image, image will not be signed. Error details: " + e.ToString());
					mImageFileName = null;
				}
			}
			else if (ImageType == WebAPIVisualData.eImageType.URL)
			{
				try
				{
					byte[] data = DownloadFromUrl(ImageSource);
					if (data != null)
					{
						File.WriteAllBytes(imageFileName, data);
						mImageFileName = imageFileName;
					}
				}
				catch(Exception e)
				{
					Log("Error saving image, image will not be signed. Error details: " + e.ToString());
					mImageFileName = null;
				}
			}
			else if (ImageType == WebAPIVisualData.eImageType.None)
			{
				Log("No image downloaded or saved to machine");
				mImageFileName = null;
			}
		}

		public override void Download()
		{
			//NOP, downloading triggered by SE on its own once ready, running in background
		}

		public void DownloadInput()
		{
			Logger.Indent();
			Log("Attempt to read instructions for batch...");
			// Reset before the stream is opened, so a cancelled call leaves an empty definition
			// list and a TotalTaskCount of 0.
			BatchTasksSequenceDefinition = new List<XmlElement>();
			Stream stream;
			if (InputType == WebAPIData.IOType.Local)
			{
				stream = new FileStream(Input, FileMode.Open, FileAccess.Read);
			}
			else
			{
				stream = OpenUrlStream(Input);
			}
			// Cancellation is checked only after the stream is open; the stream is disposed here
			// because no reader owns it yet.
			if (Cancelled)
			{
				stream?.Dispose();
				Logger.Log("Downloading of input was cancelled before it could complete.", Logger.Verbosity.DEFAULT); return;
			}
			OnBatchInputXMLObtained?.Invoke();
			Logger.Log("Obtained instructions from " + (InputType == WebAPIData.IOType.Local ? "local file" : "URL") + " source for the batch", Logger.Verbosity.DEFAULT);
			XmlReaderSettings xrSettings = Util.CreateXMLInjectionPreventingSettings();
			// CloseInput makes disposing the reader close the stream as well.
			xrSettings.CloseInput = true;
			using (XmlReader reader = XmlReader.Create(stream, xrSettings))
			{
				XmlDocument taskDoc = new XmlDocument();
				taskDoc.Load(reader);
				XmlNodeList tasks = taskDoc.GetElementsByTagName(Constants.CustomUrlScheme.WebAPI.WebAPIData.EXECUTE_TAG);
				if (tasks != null)
				{
					foreach (var o in tasks)
					{
						XmlElement task = (XmlElement)o;
						string taskType = task.GetAttribute("type");
						// Only execute elements whose type attribute matches the default or
						// internal value exactly (case-sensitive) become tasks, and their document
						// order is the processing order.
						if (!Constants.CustomUrlScheme.WebAPI.WebAPIData.TYPE_DEFAULT.Equals(taskType) && !Constants.CustomUrlScheme.WebAPI.WebAPIData.TYPE_INTERNAL.Equals(taskType))
						{
							continue;
						}
						BatchTasksSequenceDefinition.Add(task);
					}
				}
				Log($"Got input definitions: { TotalTaskCount } tasks, DOWNLOAD PROCESSING PIPELINE START");
				if (BatchTasksSequenceDefinition.Count > 0)
				{
					// Prefetch fills the queue up to capacity. With capacity 5 and 12 definitions
					// this downloads definitions 0 to 4, leaving mParallelDownloadIndex at 4; the
					// rest are fetched one per ReleaseTask.
					while (BatchTasksPreload.Count < mParallelDownloadQueueCapacity && mParallelDownloadIndex + 1 < BatchTasksSequenceDefinition.Count && !mCancelled)
					{
						DownloadTaskData();
					}
				}
				
			}
			Log("Download of instructions finished");
			Logger.Unindent();
		}

		public WebAPITask GetNextTask()
		{
			// Peeks instead of dequeuing, so the same task is returned until ReleaseTask removes
			// it, while the index still advances on every such call.
			if (BatchTasksPreload.Count > 0)
			{
				mNextTaskIndex++;
				WebAPITask onpeek = null;
				// TryPeek is tried at most twice with a 100 ms pause; if both attempts fail the
				// result is null even though the index has advanced.
				int sanity = 2;
				while (sanity-- > 0 && !BatchTasksPreload.TryPeek(out onpeek))
				{
					Thread.Sleep(100);
				}
				return onpeek;
			}
			// With the queue empty, if no tasks remain to be handed out the index is pushed to the
			// definition count to mark the end; otherwise the next task is still being downloaded
			// and the caller gets null.
			if (!IsDownloading)
			{
				mNextTaskIndex = BatchTasksSequenceDefinition.Count;
			}
			return null;
		}

		public WebAPIData GetCurrentTaskData()
		{
			if (BatchTasksPreload.Count > 0)
			{
				if (BatchTasksPreload.TryPeek(out var task))
				{
					return task.Data;
				}
			}
			return null;
		}

		public int GetCurrentTaskIndex()
		{
			return mNextTaskIndex;
		}

		/// <summary>
		/// Obtain the result of the batch processing using the results of the processed Tasks.
		/// </summary>
		public WebAPIDetailedResult GetOverallResult()
		{
			// Without SigLogInfo the batch counts as failed. A recorded BatchFailedToProcess is
			// kept as is; otherwise the result starts as done and drops to done-with-errors at the
			// first task that was not OK, e.g. results OK, OK, Error give
			// BatchResultDoneWithErrors.
			if (SigLogInfo != null)
			{
				if (SigLogInfo.DetailedResult != WebAPIDetailedResult.BatchFailedToProcess)
				{
					if (BatchTaskResults != null)
					{
						SigLogInfo.DetailedResult = WebAPIDetailedResult.BatchResultDone;
						foreach (var previous in BatchTaskResults)
						{
							if (previous.Value != WebAPIDetailedResult.OK)
							{
								SigLogInfo.DetailedResult = WebAPIDetailedResult.BatchResultDoneWithErrors;
								Log($"Batch limping because of Task { previous.Key } which resulted with {previous.Value}. Result is now { SigLogInfo.DetailedResult }");
								break;
							}
						}
					}

				}
				return SigLogInfo.DetailedResult;
			}
			return WebAPIDetailedResult.BatchFailedToProcess;
		}


		public override WebAPIBackgroundTaskResult PrepareForProcessing()
		{
			return null;
		}

		public void ReportProcessingAvailable()
		{
			mReportProcessingAvailable = true;
		}

		#endregion

		

		public string GetProcessedImageLocalFile()
		{
			return mImageFileName;
		}

		public void SetVisualParams(WebAPIVisualParams visualParams)
		{
			VisualParams = visualParams;
		}

		[Obsolete]
		public void SetSigningCertificateID(string certID)
		{
			SigningCertID = certID;
		}

		public void SetSigningConfirmed(bool confirmed)
		{
			SigningConfirmed = confirmed;
		}

		[Obsolete]
		public void SetReason(string reason)
		{
			Reason = reason;
		}

		[Obsolete]
		public void SetLocality(string locality)
		{
			Locality = locality;
		}

		public override void ReleaseData()
		{
			//NOP
		}

		public void ReleaseTask()
		{
			// Needs GetNextTask to have handed out a task first. The released head's result is
			// recorded before its data is released, then one more definition is downloaded to
			// refill the freed slot.
			if (BatchTasksPreload != null && mNextTaskIndex >= 0)
			{
				if (BatchTasksPreload.TryDequeue(out var task))
				{
					BatchTaskResults.Add(new KeyValuePair<string, WebAPIDetailedResult>(task.Data.ID, task.Data.SigLogInfo.DetailedResult));
					task.Data?.ReleaseData();
					DumpLoopState();
					DownloadTaskData();
				}
			}
		}

		/// <summary>
		/// Downloads the next Task if the preload queue has room for it. The loop of DownloadInput
		/// and ReleaseTask both call it, one at a time.
		/// </summary>
		private void DownloadTaskData()
		{
			// The lock serialises the prefetch loop and ReleaseTask, so the capacity check, index
			// advance and enqueue happen as one step.
			lock (BatchTasksPreload)
			{
				if (BatchTasksPreload.Count < mParallelDownloadQueueCapacity)
				{
					if (mParallelDownloadIndex + 1 < BatchTasksSequenceDefinition.Count)
					{
						// The index advances before the task is built; when the task has no data
						// the method returns, and that definition is neither enqueued nor retried.
						XmlElement task = BatchTasksSequenceDefinition[++mParallelDownloadIndex];
						Logger.Log($"DOWNLOADING NEXT (#{mParallelDownloadIndex + 1}) ...", Logger.Verbosity.DEFAULT);
						WebAPITask toEnqueue = new WebAPITask(task, false, true, this);
						if (toEnqueue.Data == null)
						{
							return;
						}

						OnTaskLoadingStart?.Invoke(this, toEnqueue.Data);
						// URL inputs are downloaded now; local ones are only prepared, and the
						// returned result is not used.
						if (toEnqueue.Data.InputType == WebAPIData.IOType.URL)
						{
							toEnqueue.Data.Download();
						}
						else
						{
							WebAPIBackgroundTaskResult res = toEnqueue.Data.PrepareForProcessing();
						}
						OnTaskLoadingEnd?.Invoke(this, toEnqueue.Data);
						Logger.Log("CONTINUING Processing probably of finished task #" + toEnqueue.Data.ID, Logger.Verbosity.DEFAULT);
						// Enqueued only after the loading end event, so GetNextTask can see a task
						// only once its loading has finished.
						BatchTasksPreload.Enqueue(toEnqueue);

						DumpLoopState();
						if (mReportProcessingAvailable && OnTaskDownloaded != null)
						{
							mReportProcessingAvailable = false;
							//notify UI to process
							OnTaskDownloaded?.Invoke(this, toEnqueue);
						}

					}
				}
			}
		}

		private void DumpLoopState()
		{
			if (BatchTasksPreload == null)
			{
				return;
			}
			List<string> dbgQueueSeq = new List<string>();
			foreach (var item in BatchTasksPreload)
			{
				if (item == null)
				{
					dbgQueueSeq.Add("(task NULL)");
				}
				else if (item.Data == null)
				{
					dbgQueueSeq.Add("(data NULL)");
				}
				else
				{
					dbgQueueSeq.Add(item.Data.ID);
				}
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("Current queue state: " + string.Join(", ", dbgQueueSeq) + " ...");
			if (BatchTasksPreload.Count > 0)
			{
				// mParallelDownloadIndex is zero-based, so "downloaded #4 of 12" means five
				// definitions have been fetched.
				sb.Append($"downloaded #{mParallelDownloadIndex} of {BatchTasksSequenceDefinition.Count}");
			}
			Logger.Log(sb.ToString(), Logger.Verbosity.DEFAULT);
			sb.Clear();
		}

		public void CancelProcessing()
		{
			LogWarning("There will be no more downloading or processing of this batch. Any currently running process will finish, but fail after and the overall result will be eWebAPIVisualResult.Cancelled");
			// The flag stops DownloadInput before parsing and ends its prefetch loop.
			Cancelled = true;
		}

		public bool IsWaitingForSubstituteCertificate()
		{
			return mWaitingForSubstituteCertificate;
		}

		public void SetWaitingForSubstituteCertificate(bool waiting)
		{
			mWaitingForSubstituteCertificate = waiting;
		}

		public void RequestTermination(WebAPIDetailedResult withResult)
		{
			// The result is stored first and the flag raised after; both are read back through
			// properties.
			TerminationResult = withResult;
			TerminationRequested = true;
		}

		public void SetSubstituteCertificateChain(TElMemoryCertStorage chain)
		{
			// A null chain leaves the waiting flag untouched; a non-null one replaces the signing
			// chain and then clears the waiting flag.
			if (chain == null)
			{
				LogWarning("NULL certificate chain could not be set");
				return;
			}
			if (chain != null)
			{
				Log("User certificate set by a UI control,");
				UpdateSigningCertificateChain(chain);
				SetWaitingForSubstituteCertificate(false);
			}
		}
	}
}
