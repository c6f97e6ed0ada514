/*
 * Maps an ExternalSecret onto an RdpSecret with AutoMapper. Only Credentials is mapped by
 * AutoMapper itself, from the whole source object. Every other member is ignored and filled
 * afterwards by ApplyExternalValues, which passes three index-aligned tables and the user's RDP
 * settings to SecretProfile.CopyMatchingProperties. It then settles the desktop size from the
 * custom width and height and clears UserName and Password. The reflected property list is built
 * once, in the static constructor, from PropertyNames.
 */
namespace App.Import;

using AutoMapper;
using System;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.ExternalStorage.Models;

internal sealed class RdpSecretProfile: Profile
{
	/// <summary>
	/// Names of RdpSecret properties, looked up by reflection. Entry i lines up with
	/// DisplayNames[i] and UseDefaults[i], so all three arrays must keep the same order and length
	/// (25 entries each).
	/// </summary>
	private static readonly string[] PropertyNames = new string[] {
		StringTable.GetString(53),
		StringTable.GetString(62),
		StringTable.GetString(87),
		StringTable.GetString(96),
		StringTable.GetString(126),
		StringTable.GetString(2680),
		StringTable.GetString(1449),
		StringTable.GetString(1424),
		StringTable.GetString(1652),
		StringTable.GetString(1403),
		StringTable.GetString(1700),
		StringTable.GetString(1556),
		StringTable.GetString(1515),
		StringTable.GetString(1472),
		StringTable.GetString(1603),
		StringTable.GetString(956),
		StringTable.GetString(1673),
		StringTable.GetString(2703),
		StringTable.GetString(2726),
		StringTable.GetString(2751),
		StringTable.GetString(2776),
		StringTable.GetString(2809),
		StringTable.GetString(2842),
		StringTable.GetString(2889),
		StringTable.GetString(2924),
	};
	private static readonly string[] DisplayNames = new string[] {
		StringTable.GetString(53),
		StringTable.GetString(619),
		StringTable.GetString(87),
		StringTable.GetString(638),
		StringTable.GetString(126),
		StringTable.GetString(2953),
		StringTable.GetString(655),
		StringTable.GetString(680),
		StringTable.GetString(707),
		StringTable.GetString(736),
		StringTable.GetString(2978),
		StringTable.GetString(784),
		StringTable.GetString(819),
		StringTable.GetString(860),
		StringTable.GetString(905),
		StringTable.GetString(956),
		StringTable.GetString(967),
		StringTable.GetString(3007),
		StringTable.GetString(3038),
		StringTable.GetString(3069),
		StringTable.GetString(3090),
		StringTable.GetString(3119),
		StringTable.GetString(3148),
		StringTable.GetString(3193),
		StringTable.GetString(3232),
	};
	/// <summary>
	/// True where a missing or empty source value falls back to the user's RDP settings and is
	/// noted in DefaultValues. False leaves the property unchanged.
	/// </summary>
	private static readonly bool[] UseDefaults = new bool[] {
		false,
		false,
		true,
		false,
		false,
		true,
		false,
		false,
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		false,
		false,
		false,
		false,
		false,
		false,
		false,
		false,
	};
	private static readonly System.Reflection.PropertyInfo[] TargetProperties;
	/// <summary>
	/// Type.GetProperty returns null for a name that RdpSecret does not declare as a public
	/// property, so each PropertyNames entry must match a property name exactly.
	/// </summary>
	static RdpSecretProfile()
	{
		var type = typeof(global::Zendedex.ConnectionManager.Common.Models.RdpSecret);
		TargetProperties = new System.Reflection.PropertyInfo[PropertyNames.Length];
		for(var i = 0; i < PropertyNames.Length; i++)
		{
			TargetProperties[i] = type.GetProperty(PropertyNames[i]);
		}
	}
	public RdpSecretProfile()
	{
		CreateMap<global::Zendedex.ConnectionManager.ExternalStorage.Models.ExternalSecret, global::Zendedex.ConnectionManager.Common.Models.RdpSecret>()
		.ForMember(
			obj => obj.Credentials,
			map => map.MapFrom<global::Zendedex.ConnectionManager.ExternalStorage.Models.ExternalSecret>(
				obj => obj
			)
		)
		.AfterMap((
			source,
			destination
		) => ApplyExternalValues(
			source,
			destination
		))
		.ForAllOtherMembers(
			options =>
				options.Ignore()
		);
	}
	private void ApplyExternalValues(
		global::Zendedex.ConnectionManager.ExternalStorage.Models.ExternalSecret source,
		global::Zendedex.ConnectionManager.Common.Models.RdpSecret destination
	)
	{
		var settingsProvider = MvvmCross.Mvx.IoCProvider.GetSingleton<global::Zendedex.ConnectionManager.Common.Interfaces.IUserSettingsProvider>();
		var defaults = settingsProvider.UserSettings.RdpSettings;
		SecretProfile.CopyMatchingProperties(
			source,
			destination,
			defaults,
			TargetProperties,
			DisplayNames,
			UseDefaults
		);

		DesktopSize size;
		// Both sizes must be positive and TryParseDesktopWidth must yield a size. Otherwise the
		// custom values are zeroed and DesktopSize comes from the defaults.
		if(
			destination.CustomHeight > 0 &&
			destination.CustomWidth > 0 &&
			DesktopSizeExtensions.TryParseDesktopWidth(
				destination.CustomWidth,
				destination.CustomHeight,
				out size
			)
		)
		{
			destination.DesktopSize = size;

			// GetString(2953) is DisplayNames[5], so this drops the default-value notes for that
			// entry once a valid custom size is in place.
			source.DefaultValues.RemoveAll(
				entry => entry.StartsWith(
					StringTable.GetString(2953)
				)
			);
		}
		else
		{
			destination.CustomHeight = 0;
			destination.CustomWidth = 0;
			destination.DesktopSize = defaults.DesktopSize;
		}
		// Runs after CopyMatchingProperties, so these two end up null whatever the source held.
		destination.UserName = null!;
		destination.Password = null!;
	}
}
