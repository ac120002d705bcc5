/*
 * Plain data holders for an application's requested permission rights and redirect URIs, plus a
 * result object that gathers identifiers, credential outcomes and the requested rights and URIs
 * after an app update.
 */
using System.Collections.Generic;

namespace Belveza.Azure.Graph;

public class GraphAzureAppRight
{
	public string Audience { get; set; } = "00000003-0000-0000-c000-000000000000";  // default: Microsoft Graph
	public string RightsIdentifier { get; set; }

	public GraphPermissionType Type { get; set; }

	public override string ToString()
	{
		// Joins audience and identifier with a colon and appends the type in parentheses.
		return $"{Audience}:{RightsIdentifier} ({Type})";
	}
}

public class GraphAzureRedirectUri
{
	public GraphAzureRedirectUriType Type { get; set; }
	public string Uri { get; set; }

	public override string ToString()
	{
		return $"{Type}: {Uri}";
	}
}

public class GraphAzureAppUpdateResult
{
	public string AppId { get; set; }
	public string ObjectId { get; set; }
	public string DisplayName { get; set; }
	public bool Created { get; set; }

	public bool ClientSecretCreated { get; set; }
	public string ClientSecret { get; set; }
	public bool CertificateConfigured { get; set; }
	public string CertificateThumbprint { get; set; }

	/// <summary>
	/// Both lists start empty rather than null, so callers can add to them directly.
	/// </summary>
	public List<GraphAzureAppRight> RequestedRights { get; set; } = new();
	public List<GraphAzureRedirectUri> RequestedRedirectUris { get; set; } = new();

	public GraphAppDefinition Definition { get; set; }
}
