/*
 * Tests the setup view models, each against a fresh registry key: ModelConfigVM loading a model
 * and remembering it, the capture-source options of both engines, and DictationConfigVM's
 * destination mask with its Next, Back and Cancel results.
 */
using System.IO;
using System.Threading.Tasks;
using Dictation.ViewModels;
using EngineCommon;
using Xunit;

namespace Dictation.Tests
{
	public class SetupTests
	{
		[Fact]
		public async Task modelLoadsAndIsSavedAsTheLastModel()
		{
			// Each test gets its own GUID-named key, so saved settings never carry over between
			// tests.
			using var key = TestEnv.registryKey();
			var path = TestEnv.model( ("mic", "hello") );
			var vm = new ModelConfigVM( key );
			Assert.False( vm.hasLastModel );

			vm.modelPath = path;
			vm.voxtral = true;
			// actLoad starts the load; with voxtral set, the engine awaited from the task carries
			// a Voxtral model.
			vm.actLoad();
			using( var engine = await vm.task )
				Assert.NotNull( engine.voxtral );

			// A second view model on the same key reads back what the first one saved: the model
			// file name and the engine choice.
			var next = new ModelConfigVM( key );
			Assert.Equal( "model.bin", next.lastModelName );
			Assert.True( next.voxtral );
			using( var engine = await next.loadLastModel() )
				Assert.Equal( new[] { "mic" }, engine.voxtral.listCaptureDevices() );
		}

		[Fact]
		public async Task modelErrorsAreShownAndTheStepStays()
		{
			using var key = TestEnv.registryKey();
			// The saved path names a missing file; loadLastModel passes on the
			// FileNotFoundException and also puts the path in errorMessage.
			key.SetValue( "modelPath", TestEnv.model() + ".missing" );
			var vm = new ModelConfigVM( key );

			await Assert.ThrowsAsync<FileNotFoundException>( vm.loadLastModel );
			Assert.Contains( "model.bin.missing", vm.errorMessage );

			// A blank path is refused before any load, and the task stays incomplete, so the step
			// stays open.
			vm.modelPath = " ";
			vm.actLoad();
			Assert.Equal( "Please choose a model file", vm.errorMessage );
			Assert.False( vm.task.IsCompleted );
		}

		[Fact]
		public void captureSourcesComeFromTheModelFolderAndTheSavedOneIsRestored()
		{
			using var key = TestEnv.registryKey();
			var path = TestEnv.model( ("b", "x"), ("a", "y") );
			var whisper = new Whisper.ViewModels.CaptureOptionsVM( key, true );
			whisper.initialise( new TranscribeEngine( Whisper.Library.loadModel( path ) ) );
			// The sources come back as a, b, and with nothing saved the first one is selected.
			Assert.Equal( new[] { "a", "b" }, whisper.captureSources );
			Assert.Equal( "a", whisper.selectedCaptureSource );

			whisper.selectedCaptureSource = "b";
			// Whisper's view model saves "b", and Voxtral's view model reads it from the same key;
			// validate returns null once a source is chosen.
			whisper.save();
			var voxtral = new Voxtral.ViewModels.CaptureOptionsVM( key );
			voxtral.initialise( new TranscribeEngine( Voxtral.Library.loadModel( path ) ) );
			Assert.Equal( "b", voxtral.result().captureSource );
			Assert.Null( voxtral.validate() );
		}

		[Fact]
		public void withoutCaptureSourcesValidateAsksForOne()
		{
			using var key = TestEnv.registryKey();
			var vm = new Whisper.ViewModels.CaptureOptionsVM( key, true );
			// A model folder with no .txt files gives no sources, so nothing is selected.
			vm.initialise( new TranscribeEngine( Whisper.Library.loadModel( TestEnv.model() ) ) );
			Assert.Null( vm.selectedCaptureSource );
			Assert.Equal( "Please select a capture source", vm.validate() );
		}

		/// <summary>
		/// web combines the three browser type bits of the allowed-destinations mask.
		/// </summary>
		static readonly uint web = AutomationUtils.typeBit( eElementType.BrowserHttp ) | AutomationUtils.typeBit( eElementType.BrowserHttps ) | AutomationUtils.typeBit( eElementType.BrowserOther );

		[Fact]
		public async Task dictationSettingsNextSavesTheMask()
		{
			using var key = TestEnv.registryKey();
			var vm = new DictationConfigVM( key );
			Assert.True( vm.filter.destinationAllowed( web ) );

			vm.filter.destinationAllow( web, false );
			vm.filter.destinationAllow( AutomationUtils.typeBit( eElementType.BrowserHttps ), true );
			// With https allowed and http and other browsers disallowed, destinationAllowed on the
			// three-bit mask is false: the assertion requires every one of its bits to be allowed.
			Assert.False( vm.filter.destinationAllowed( web ) );
			vm.actNext();
			var config = ( await vm.task ).Value;
			// Of the web bits, only https survives, and the Win32 bit is untouched.
			Assert.Equal( AutomationUtils.typeBit( eElementType.BrowserHttps ), config.allowedDestinations & web );
			Assert.NotEqual( 0u, config.allowedDestinations & AutomationUtils.typeBit( eElementType.Win32 ) );

			// A new view model on the same key reloads the saved mask.
			Assert.Equal( config.allowedDestinations, new DictationConfigVM( key ).filter.mask );
		}

		[Fact]
		public async Task dictationSettingsBackGivesNullAndCancelCancels()
		{
			using var key = TestEnv.registryKey();
			var back = new DictationConfigVM( key );
			// Back completes the task with null, while Cancel cancels it.
			back.actBack();
			Assert.Null( await back.task );

			var cancel = new DictationConfigVM( key );
			cancel.actCancel();
			Assert.True( cancel.task.IsCanceled );
		}
	}
}
