/*
 * Runs the window through a series of screens: load a transcription model, choose capture
 * settings, choose dictation settings, then dictate in a topmost borderless toolbar. Each step
 * builds a view model from MainWindowVM, puts its view into contentRoot and awaits the view
 * model's task. A null capture or dictation config result steps back one screen. While a screen is
 * awaited, its view model is held in currentVm, so closing the window disposes it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Dictation.ViewModels;
using Whisper;
using Whisper.ViewModels;

using WPF = System.Windows;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Windows.Media.Animation;
using Whisper.Views;
using EngineCommon;
using Dictation.Views;

namespace Dictation
{
	public partial class MainWindow : WindowBase
	{
		/// <summary>
		/// Loaded can fire more than once, and each time would otherwise start a second screen
		/// sequence.
		/// </summary>
		bool rootLoaded = false;
		/// <summary>
		/// Set and cleared only through CancelRaii; read by window_Closing.
		/// </summary>
		IDisposable? currentVm;

		public MainWindow()
		{
			InitializeComponent();
			Startup.setEvaluationTitle(this);
		}

		private async void contentRoot_Loaded(object sender, RoutedEventArgs e)
		{
			if (rootLoaded)
				return;
			rootLoaded = true;

			//--- 

			Task task;

			try
			{
				// dictationMain is async, so only this constructor can throw here; errors inside
				// dictationMain come out of the await below.
				var model = new MainWindowVM(this);
				task = dictationMain(model);
			}
			catch (Exception x)
			{
				var message = "Unable to initialise the application.\n" + x.Message;
				MessageBox.Show(this, message, "Operation failed", MessageBoxButton.OK, MessageBoxImage.Warning);
				Close();
				return;
			}

			try
			{
				// A cancelled task closes the window with no message; any other exception is shown
				// first.
				await task;
			}
			catch (TaskCanceledException)
			{
				Close();
			}
			catch (Exception x)
			{
				MessageBox.Show(this, x.Message, "Operation failed", MessageBoxButton.OK, MessageBoxImage.Warning);
				Close();
			}
		}

		async Task<EngineCommon.TranscribeEngine> loadModel(MainWindowVM viewModel, bool loadLastModel)
		{
			using var vm = viewModel.modelConfig();
			using var cancel = this.cancel(vm);

			// When the last model loads, the config screen is never shown; if loading fails,
			// control falls through to ModelConfigView instead.
			if (loadLastModel && vm.hasLastModel)
			{
				var view = new LoadLastModelView();
				view.DataContext = vm;
				view.setMessage($"Loading {vm.lastModelName}…");
				this.contentRoot.Child = view;

				try
				{
					return await vm.loadLastModel();
				}
				catch
				{
					// Ignore this error: we will reallocate the model.
				}
			}

			var dashboard = new ModelConfigView();
			dashboard.DataContext = vm;
			this.contentRoot.Child = dashboard;

			return await vm.task;
		}

		async Task<EngineCaptureOptions?> captureConfig(MainWindowVM viewModel, EngineCommon.TranscribeEngine engine, bool skip)
		{
			using var vm = viewModel.captureConfig(engine);
			// Skipping returns before the view is shown and before the view model is registered
			// for cancellation.
			if (skip && vm.canSkip())
				return vm.result();

			using var cancel = this.cancel(vm);

			var view = vm.createView();
			view.DataContext = vm;
			contentRoot.Child = view;

			using var window = new WindowStateBackup(this);

			//--- fixed size
			this.ResizeMode = ResizeMode.CanResize;
			this.SizeToContent = SizeToContent.Manual;
			this.MinWidth = 800;
			this.MinHeight = 450;
			this.Width = 800;
			this.Height = 450;

			//--- wait
			return await vm.task;
		}

		async Task<DictationConfig?> dictationConfig(MainWindowVM viewModel)
		{
			using var vm = viewModel.dictationConfig();
			using var cancel = this.cancel(vm);

			var view = new DictationConfigView();
			view.DataContext = vm;
			contentRoot.Child = view;
			return await vm.task;
		}

		async Task dictationImpl(MainWindowVM viewModel, EngineCommon.TranscribeEngine engine, EngineCaptureOptions captureOptions, DictationConfig dict)
		{
			using var vm = viewModel.dictation(engine, captureOptions, dict);
			using var cancel = this.cancel(vm);
			// The using declarations are disposed in reverse order when dictation ends, so
			// WindowStateBackup goes before WindowPositionBackup.
			using var pos = new Whisper.WindowPositionBackup(this);
			using var window = new WindowStateBackup(this);

			var view = vm.createView();
			view.DataContext = vm;
			contentRoot.Child = view;

			//--- toolbar style
			this.Topmost = true;
			this.WindowStyle = WindowStyle.None;
			this.ResizeMode = ResizeMode.NoResize;
			this.ShowInTaskbar = false;

			//--- position

			viewModel.loadToolbarPosition();

			//--- wait

			await vm.task;
		}

		async Task dictationMain(MainWindowVM viewModel)
		{
			// Every loop below is while(true), so this method ends only by an exception, which
			// disposes the view model and the engine.
			using var vm = viewModel;

			bool loadLastModel = true;
			bool skipCaptureConfig = true;
			EngineCommon.TranscribeEngine? engine = null;
			try
			{
				while (true)
				{
					//--- open a model

					engine = await loadModel(viewModel, loadLastModel);

					while (true)
					{
						//--- capture configuration

						var captureOptions = await captureConfig(viewModel, engine, skipCaptureConfig);
						if (captureOptions == null)
						{
							// The engine is disposed and set to null first, so the finally block
							// does not dispose it a second time.
							engine.Dispose();
							engine = null;
							// Going back shows the model config screen instead of automatically
							// reloading the last model.
							loadLastModel = false;
							break;
						}

						//--- dictation configuration

						while (true)
						{
							var config = await dictationConfig(viewModel);
							if (config == null)
							{
								// After leaving dictation settings, the capture screen is shown
								// again rather than skipped.
								skipCaptureConfig = false;
								break;
							}

							//--- start dictation

							await dictationImpl(viewModel, engine, captureOptions, config.Value);
						}
					}
				}
			}
			finally
			{
				engine?.Dispose();
			}
		}

		/// <summary>
		/// Registers a view model in currentVm for a using scope and clears it on dispose; nested
		/// scopes do not restore the previous value.
		/// </summary>
		private readonly struct CancelRaii : IDisposable
		{
			private readonly MainWindow window;

			public CancelRaii(MainWindow window, IDisposable impl)
			{
				this.window = window;
				window.currentVm = impl;
			}

			void IDisposable.Dispose()
			{
				window.currentVm = null;
			}
		}

		private CancelRaii cancel(IDisposable impl)
		{
			return new CancelRaii(this, impl);
		}

		private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Disposes the view model of the screen currently being awaited, if there is one.
			currentVm?.Dispose();
		}
	}
}
