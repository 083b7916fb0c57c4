/*
 * Success is 0 and the failures run from 1 to 22 in declared order. IClanEvents.ActionReply hands
 * one of these back with an int serial.
 */
namespace BelriNex.Model.Clan
{
	public enum ClanReply
	{
		Success = 0,
		ServerFailure,
		NoSuchMember,
		AlreadyMember,
		InOtherClan,
		InvitationRequired,
		Denied,
		NoSuchRequest,
		NoSpace,
		WrongTime,
		TooEarly,
		NoUnits,
		AlreadyInvited,
		LowRating,
		NoResources,
		BadName,
		BadDescription,
		BadIcon,
		TooLong,
		EmptyClan,
		TooShort,
		RequestAlreadySent,
		TooMany
	}
}
