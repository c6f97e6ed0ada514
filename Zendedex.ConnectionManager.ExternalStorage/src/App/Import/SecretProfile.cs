/*
 * Turns an ExternalSecret into a Secret by choosing a concrete mapping from the type name in its
 * property bag. It also holds the reflection-based copy shared by the concrete profiles. Problems
 * are reported by adding text to the source's WrongValues and DefaultValues lists.
 */
using System;
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace App.Import;

internal sealed class SecretProfile : Profile
{
	public SecretProfile()
	{
		CreateMap<global::Zendedex.ConnectionManager.ExternalStorage.Models.ExternalSecret, global::Zendedex.ConnectionManager.Common.Models.Secret>()
		.ConvertUsing(
			source =>
				ConvertSecret(
					source
				)
		);
	}
	private global::Zendedex.ConnectionManager.Common.Models.Secret ConvertSecret(
		global::Zendedex.ConnectionManager.ExternalStorage.Models.ExternalSecret source
	)
	{
		// Looked up on each conversion, so an IMapper must be registered in the container before
		// any secret is mapped.
		var mapper = MvvmCross.Mvx.IoCProvider.GetSingleton<AutoMapper.IMapper>();
		var secretType = source.Type;
		// A missing entry, or one that is not a string, gives an empty type name.
		string typeName = source.PropertyValues.TryGetValue(
			StringTable.GetString(44),
			out var o
		) && o is string s ? s : "";
		var resolvedType = secretType.Convert(typeName);
		switch(resolvedType)
		{
			case SecretType.Rdp:
				return mapper.Map<global::Zendedex.ConnectionManager.Common.Models.RdpSecret>(
					source
				);
			case SecretType.Ssh:
				return mapper.Map<global::Zendedex.ConnectionManager.Common.Models.SshSecret>(
					source
				);
			default:
				// The message is added to WrongValues before the throw, so it stays on the source
				// object.
				source.WrongValues.Add(
					string.Format(
						StringTable.GetString(3263),
						typeName
					)
				);
				throw new NotSupportedException();
		}
	}
	public static void CopyMatchingProperties(
		global::Zendedex.ConnectionManager.ExternalStorage.Models.ExternalSecret source,
		object target,
		object defaults,
		System.Reflection.PropertyInfo[] properties,
		string[] displayNames,
		bool[] useDefaults
	)
	{
		var values = source.PropertyValues;
		for(var i = 0; i < properties.Length; i++)
		{
			var property = properties[i];
			// A non-empty string is used as it is. An int is turned into text first, so 0 becomes
			// "0" and is still converted. Missing or empty values go to the default branch.
			if(
				values.TryGetValue(property.Name, out var value) &&
				value is string s0 &&
				s0.Length > 0 ||
				value is int i0 && (s0 = i0.ToString()).Length > 0
			)
			{
				if(s0.Convert(property.PropertyType, false, out var converted))
				{
					property.SetValue(
						target,
						value = converted
					);
				}
				else
				{
					// On a failed conversion the target property keeps its current value.
					source.WrongValues.Add(
						string.Format(
							StringTable.GetString(3340),
							displayNames[i],
							s0
						)
					);
				}
			}
			else if(useDefaults[i])
			{
				// Reads the same PropertyInfo from defaults, so defaults must be an instance of
				// the type declaring each property, or reflection throws.
				property.SetValue(
					target,
					value = property.GetValue(
						defaults
					)
				);
				source.DefaultValues.Add(
					string.Format(
						(value is bool || value is AudioResources) ?
							StringTable.GetString(3412) :
							StringTable.GetString(3375),
						displayNames[i],
						value.Description()
					)
				);
			}
		}
	}
}
