/*
 * Option enums for dashboard UI settings, covering scaling, text and alarm indication, alignment
 * and anchoring, navigation, time display and channel value conversion.
 */
using System;

namespace Telrelor.BusinessObjects.UI {
	public enum ScalingModes {
		None,
		AllVisible,
		Stretch,
		UpOnly
	}

	public enum IndicationStyle {
		Normal,
		Italic,
		Bold,
		BoldItalic
	}

	public enum ChannelNavigationTypes {
		Disabled,
		NavigateOnLOWtoHIGH,
		NavigateOnHIGHTtoLOW,
		FlashOnAnyUnacknowledgedAlarm
	}

	public enum IndicationType {
		Off,
		Inverse,
		Flashing,
		ColorChange,
		BackgroundColorChange
	}

	public enum TrendOrientation {
		Unknown,
		Horizontal,
		Vertical
	}

	public enum GridTicksType {
		Disabled,
		FixedNumber,
		MajorTicks,
		AllTicks
	}

	public enum LogFileSources {
		Unknown,
		Manual,
		Directory,
		LogFile,
		DB,
		DBLog
	}

	public enum NavigationType {
		OpenDashboard,
		RunCommand,
		OpenAndRun,
		Logout
	}

	/// <summary>
	/// The explicit 1 makes Minimum 1, Maximum 2, Average 3 and StandardDeviation 4, so zero is not
	/// a member.
	/// </summary>
	public enum StatisticalProcessControl {
		Minimum = 1,
		Maximum, Average, StandardDeviation
	}

	public enum TimeDisplayTypes {
		Absolute,
		Elapsed
	}

	public enum UITargets {
		Unknow,
		Content,
		Header,
		Footer
	}

	/// <summary>
	/// Disabled is -1, which leaves DigitalToAnalog at 0, so a default ConversionType is
	/// DigitalToAnalog, not Disabled.
	/// </summary>
	public enum ConversionType {
		Disabled = -1,
		DigitalToAnalog,
		AnalogScaling,
		StatisticalProcessControl
	}

	/// <summary>
	/// Values combine bitwise, e.g. Top | Left is 3 and Top | Bottom is 5.
	/// </summary>
	[Flags]
	public enum AnchorStyles {
		None = 0,
		Top = 1,
		Left = 2,
		Bottom = 4,
		Right = 8
	}

	public enum Alignment {
		TopLeft,
		TopCenter,
		TopRight,
		CenterLeft,
		CenterAll,
		CenterRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}

	public enum SimpleAlignment {
		Left,
		Center,
		Right
	}

	public enum TimeUnits {
		Unknown,
		Seconds,
		Minutes,
		Hours,
		Years,
		Months,
		Days
	}
}
