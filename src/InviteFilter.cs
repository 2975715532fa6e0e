/*
 * Chooses which people an invite targets: everyone, users, or non-users.
 */
using UnityEngine;

public enum InviteFilter {
	All,
	Users,
	NonUsers
}
