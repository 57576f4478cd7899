/*
 * Builds a plain-text diagnostic report, saves it to the user's desktop and then tells the user
 * the file name. RecordStatusData takes a snapshot of the IDN and sequencer entries from
 * DebugQueue into a static string. WriteData later appends whatever snapshot was last taken, so
 * the report shows queue state at the moment of recording rather than at the moment of writing.
 * WriteData puts together a version and OS header, the optional user, exception and stack
 * sections, referenced assembly versions and that snapshot, then writes the file and reports
 * through a dialog.
 */
using MvvmDialogs.ViewModels;
using SoldaNex.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Utility;

namespace SoldaNex;

static class ReportLogGeneration
{
	/// <summary>
	/// Shared between RecordStatusData and WriteData; it stays empty until the first recording.
	/// </summary>
	static string StatusData = string.Empty;

	public static void RecordStatusData()
	{
		// Replaces any earlier snapshot, so only the latest capture reaches a report.
		StatusData = GetStatusData();
	}

	public static void WriteData(ObservableCollection<IDialogViewModel>? dialogs, DateTime currentTime, string? extraData = null, string?
		exception = null, string? innerException = null, string? stack = null)
	{
		// The time uses underscores instead of colons, which keeps it valid as a file name.
		// Because precision stops at seconds, two reports in the same second get the same name,
		// and FileMode.Create below overwrites the first.
		string fileName = $"{"SydaNia Test Bridge WELRATIX Report"} {currentTime.ToString("yyyy_MM_dd HH_mm_ss")}.txt";

		var outputText = new StringBuilder();

		// Only Major.Minor.Build is printed below; if Version is null those parts print as empty.
		Version? versionInfo = Assembly.GetEntryAssembly()!.GetName().Version;

		outputText.AppendLine($"Test Bridge WELRATIX Version: {versionInfo?.Major}.{versionInfo?.Minor}.{versionInfo?.Build}");
		outputText.AppendLine($"Date: {currentTime.ToString("dd MMM yyyy HH:mm:ss")}");
		outputText.AppendLine($"OS: {RuntimeInformation.OSDescription}");
		outputText.AppendLine($".Net Versions");
		outputText.AppendLine(HardwareDetails.GetNetCoreVersions());

		// Null and empty strings both skip the section, and this holds for the exception and inner
		// exception blocks too.
		if (extraData is not null && extraData.Length > 0)
		{
			outputText.AppendLine($"--User Entry Data Start--");
			outputText.AppendLine(extraData);
			outputText.AppendLine($"--User Entry Data End--");
			outputText.AppendLine(string.Empty);
		}

		if (exception is not null && exception.Length > 0)
		{
			outputText.AppendLine($"--Exception Data Start--");
			outputText.AppendLine(exception);
			outputText.AppendLine($"--Exception Data End--");
			outputText.AppendLine(string.Empty);
		}

		if (innerException is not null && innerException.Length > 0)
		{
			outputText.AppendLine($"--Inner Exception Data Start--");
			outputText.AppendLine(innerException);
			outputText.AppendLine($"--Inner Exception Data End--");
			outputText.AppendLine(string.Empty);
		}

		// Unlike the sections above, this one appears whenever stack is non-null, even if it is
		// empty.
		if (stack is not null)
		{
			outputText.AppendLine($"--Stack Data Start--");
			outputText.AppendLine(stack);
			outputText.AppendLine($"--Stack Data End--");
			outputText.AppendLine(string.Empty);
		}

		outputText.AppendLine(GetAssemblyInformation());
		outputText.AppendLine();

		// If RecordStatusData was never called, this adds only a blank line.
		outputText.AppendLine(StatusData);
		outputText.AppendLine();

		using (var desktopFileStream = new FileStream(
		Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + Path.DirectorySeparatorChar + fileName,
		FileMode.Create,
		FileAccess.Write))
		using (var writer = new StreamWriter(desktopFileStream))
		{
			writer.WriteLine(outputText.ToString());
		}

		var message = $"Written report log to the desktop with a filename of{Environment.NewLine}" +
			$"{fileName}" + $"{Environment.NewLine}{Environment.NewLine}" +
			$"Please provide the file to GarroNo";

		// With a dialog collection, the message goes through the MVVM dialog view model; otherwise
		// it falls back to a direct WPF MessageBox.
		if (dialogs is not null)
		{
			var messageBoxViewModel = new MessageBoxViewModel(message, "Report log written")
			{
				Buttons = System.Windows.MessageBoxButton.OK,
				Image = System.Windows.MessageBoxImage.Information
			};

			messageBoxViewModel.Show(dialogs);
		}
		else
		{
			MessageBox.Show(message, "Report log written", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
		}
	}

	private static string GetStatusData()
	{
		var outputText = new StringBuilder();

		outputText.AppendLine($"--System IDNs Start--");
		foreach (var idn in DebugQueue.Instance.GetIDNData())
		{
			outputText.AppendLine($"{idn}");
		}
		outputText.AppendLine($"--System IDNs End--");

		outputText.AppendLine($"--System Sequencer Start--");
		foreach (var item in DebugQueue.Instance.GetData())
		{
			outputText.AppendLine($"{item}");
		}
		outputText.AppendLine($"--System Sequencer End--");

		return outputText.ToString();
	}

	/// <summary>
	/// Returns version information about the running GUI and all referenced assemblies
	/// </summary>
	private static string GetAssemblyInformation()
	{
		var outputText = new StringBuilder();
		outputText.AppendLine($"--Executable Assembly Information Start--");
		outputText.AppendLine($"GUI Version - {Assembly.GetExecutingAssembly().GetName().Version?.ToString()}");

		// These are the assembly references recorded in metadata, not the assemblies actually
		// loaded at runtime.
		foreach (var a in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
		{
			outputText.AppendLine($"Name: {a.Name} Ver: {a.Version}");
		}

		outputText.AppendLine($"--Executable Assembly Information End--");

		return outputText.ToString();
	}
}
