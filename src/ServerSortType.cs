/*
 * Server list fields that can be sorted on.
 */
using System;

public enum ServerSortType
{
	Name,
	Ip,
	Ping,
	Players,
	Map,
	Version
}
