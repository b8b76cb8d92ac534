using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// Identity is the network id together with the route id; RouteId comparison is ordinal and
  /// case-sensitive.
  /// </summary>
  public class RouteIdentity
  {
    public int NetworkId { get; private set; }
    public string RouteId { get; private set; }

    public RouteIdentity() { }

    public RouteIdentity(int networkId, string routeId)
    {
      NetworkId = networkId;
      RouteId = routeId;
    }

    public static bool operator ==(RouteIdentity left, RouteIdentity right)
    {
      // The static object.Equals is used so that null operands are handled without recursion back
      // into this operator.
      return Equals(left, right);
    }

    public static bool operator !=(RouteIdentity left, RouteIdentity right)
    {
      return !Equals(left, right);
    }

    public bool Equals(RouteIdentity other)
    {
      // This == calls the overloaded operator, which goes through object.Equals and does not loop
      // back into this check.
      if (other == null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      return NetworkId == other.NetworkId && RouteId == other.RouteId;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      // An exact type check, so an instance of a derived type is never equal to a RouteIdentity.
      if (obj.GetType() != typeof(RouteIdentity))
        return false;

      return Equals((RouteIdentity) obj);
    }

    public override int GetHashCode()
    {
      // A null or empty RouteId hashes by network only, which keeps the hash consistent with
      // equality because null never equals empty.
      if (string.IsNullOrEmpty(RouteId))
        return NetworkId.GetHashCode();

      return NetworkId.GetHashCode() ^ RouteId.GetHashCode();
    }
  }


  public class RouteLockState
  {
    public RouteIdentity RouteIdentity { get; set; }
    public IEnumerable<RouteLock> RouteLocks { get; set; }
    private readonly string _currentUser;

    public RouteLockState(string currentUser = null)
    {
      _currentUser = string.IsNullOrEmpty(currentUser) ? GetWindowsUser() : currentUser;
    }

    public RouteLockState(RouteIdentity routeIdentity, IEnumerable<RouteLock> routeLocks, string currentUser = null)
    {
      RouteIdentity = routeIdentity;
      RouteLocks = routeLocks;
      _currentUser = string.IsNullOrEmpty(currentUser) ? GetWindowsUser() : currentUser;
    }

    public static string GetWindowsUser()
    {
      return string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
    }

    /// <summary>
    /// Checks whether a LRS Route lock exists for the current user.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if exists; otherwise, <c>false</c>.
    /// </returns>
    public bool RouteLockExistsForCurrentUser()
    {
      // Route locks only: locks that carry an event class name are left out.
      return RouteLocks != null &&
             RouteLocks.Any(routeLock => routeLock != null && routeLock.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase) &&
                                         string.IsNullOrEmpty(routeLock.EventFeatureClass));
    }

    /// <summary>
    /// Checks whether a LRS Feature Class Name lock exists for the current user.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if exists; otherwise, <c>false</c>.
    /// </returns>
    public bool EventLockExistsForCurrentUser()
    {
      return RouteLocks != null &&
             RouteLocks.Any(routeLock => routeLock != null && routeLock.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase) &&
                                         !string.IsNullOrEmpty(routeLock.EventFeatureClass));
    }

    /// <summary>
    /// Checks whether a locked for another user or for another version does exist at all.
    /// </summary>
    /// <param name="currentVersionName">Version name to match.</param>
    public bool LockExistsForAnotherUserOrInAnotherVersion(string currentVersionName)
    {
      // A lock matches if either the user or the version differs; version names are compared
      // exactly, case-sensitive.
      return RouteLocks != null &&
        RouteLocks.Any(routeLock => routeLock != null &&
        (!routeLock.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase) || routeLock.LockVersion != currentVersionName));
    }

    /// <summary>
    /// Gets LRS Route locked by another user..
    /// </summary>
    /// <returns>Lock object.</returns>
    public RouteLock GetLockByAnotherUser()
    {
      // Compares only the user, whatever the version of the lock.
      return RouteLocks == null ? null : RouteLocks.FirstOrDefault(routeLock => routeLock != null &&
                                                                                !routeLock.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Gets LRS Route locked in another version.
    /// </summary>
    /// <param name="currentVersionName">Version name to match.</param>
    /// <returns>Lock object.</returns>
    public RouteLock GetLockInAnotherVersion(string currentVersionName)
    {
      // Compares only the version, so the current user's own lock in another version is also
      // returned.
      return RouteLocks == null ? null : RouteLocks.FirstOrDefault(routeLock => routeLock != null && routeLock.LockVersion != currentVersionName);
    }

    /// <summary>
    /// Checks whether a LRS Route in the version was locked by current user.
    /// </summary>
    /// <param name="currentVersionName">Version name to match.</param>
    /// <returns>
    ///   <c>true</c> if it was locked; otherwise, <c>false</c>.
    /// </returns>
    public bool RouteLockExistsForCurrentUserInCurrentVersion(string currentVersionName)
    {
      return RouteLocks != null &&
             RouteLocks.Any(routeLock => routeLock != null && routeLock.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase)
                                        && routeLock.LockVersion == currentVersionName
                                        && string.IsNullOrEmpty(routeLock.EventFeatureClass));
    }

    /// <summary>
    /// Checks whether a LRS Event in the version was locked by current user.
    /// </summary>
    /// <param name="currentVersionName">Version name to match.</param>
    /// <param name="eventFeatureClass">Event Feature Class Name</param>
    /// <returns>
    ///   <c>true</c> if it was locked; otherwise, <c>false</c>.
    /// </returns>
    public bool LockExistsForCurrentUserInCurrentVersion(string currentVersionName, string eventFeatureClass)
    {
      // A route lock on the route also covers every event class on it, so it satisfies any
      // requested event class.
      return RouteLocks != null &&
             RouteLocks.Any(routeLock => routeLock != null && routeLock.LockUser.IsEqual(_currentUser, StringComparison.OrdinalIgnoreCase)
                                        && routeLock.LockVersion == currentVersionName
                                        && (string.IsNullOrEmpty(routeLock.EventFeatureClass) ||routeLock.EventFeatureClass.IsEqual(eventFeatureClass, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Checks whether a locked exists for requested type.
    /// </summary>
    /// <param name="lockType">Route or event.</param>
    /// <param name="lockUserType">Current or another user.</param>
    /// <param name="lockVersionType">Current or another version.</param>
    /// <param name="currentVersionName">Version name to match if <seealso cref="lockVersionType"/> is any.</param>
    /// <param name="eventFeatureClass">Event Feature Class Name</param>
    /// <returns>
    ///   <c>true</c> if it was locked; otherwise, <c>false</c>.
    /// </returns>
    public bool LockExists(LockType lockType = LockType.Any, 
      LockUserType lockUserType = LockUserType.Any, LockVersionType lockVersionType = LockVersionType.Any,
      string currentVersionName = null, string eventFeatureClass = null)
    {
      // All three filters must pass; each one left at Any does not constrain that dimension.
      return RouteLocks != null && 
        RouteLocks.Any(routeLock => routeLock != null && 
          IsLockedByUser(routeLock, lockUserType, _currentUser) && IsLockedInVersion(routeLock, lockVersionType, currentVersionName) && 
          IsRequiredLockType(routeLock, lockType, eventFeatureClass));
    }

    /// <summary>
    /// Gets a locked exists for requested type.
    /// </summary>
    /// <param name="lockType">Route or event.</param>
    /// <param name="lockUserType">Current or another user.</param>
    /// <param name="lockVersionType">Current or another version.</param>
    /// <param name="currentVersionName">Version name to match if <seealso cref="lockVersionType"/> is any.</param>
    /// <param name="eventFeatureClass">Event Feature Class Name</param>
    /// <returns>Lock object if any has found; otherwise, <c>null</c>.</returns>
    public RouteLock GetLock(LockType lockType = LockType.Any,
      LockUserType lockUserType = LockUserType.Any, LockVersionType lockVersionType = LockVersionType.Any,
      string currentVersionName = null, string eventFeatureClass = null)
    {
      // Same filter as LockExists; returns the first match in enumeration order.
      return RouteLocks != null ? RouteLocks.FirstOrDefault(routeLock => routeLock != null &&
              IsLockedByUser(routeLock, lockUserType, _currentUser) && IsLockedInVersion(routeLock, lockVersionType, currentVersionName) &&
              IsRequiredLockType(routeLock, lockType, eventFeatureClass)) : null;
    }

    private bool IsLockedByUser(RouteLock routeLock, LockUserType lockUserType, string currentUser)
    {
      if (lockUserType == LockUserType.Any)
        return true;

      // A lock with a null LockUser counts as held by another user, unless IsEqual treats two
      // nulls as equal.
      bool locked = routeLock.LockUser.IsEqual(currentUser, StringComparison.OrdinalIgnoreCase);

      return (lockUserType == LockUserType.CurrentUser && locked) || (lockUserType == LockUserType.AnotherUser && !locked);
    }
    private bool IsLockedInVersion(RouteLock routeLock, LockVersionType lockVersionType, string currentVersionName)
    {
      if (lockVersionType == LockVersionType.Any)
        return true;

      // With AnotherVersion and a null currentVersionName, every lock with a version set matches.
      bool locked = routeLock.LockVersion == currentVersionName;

      return (lockVersionType == LockVersionType.CurrentVersion && locked) || (lockVersionType == LockVersionType.AnotherVersion && !locked);
    }

    private bool IsRequiredLockType(RouteLock routeLock, LockType lockType, string eventFeatureClass)
    {
      if (lockType == LockType.Any)
        return true;

      // A null or empty EventFeatureClass marks a whole-route lock.
      bool isRouteLock = string.IsNullOrEmpty(routeLock.EventFeatureClass);
      if (lockType == LockType.Route && isRouteLock)
        return true;

      if (lockType == LockType.Event && !isRouteLock)
      {
        // With no event class named, any event lock matches.
        if (string.IsNullOrEmpty(eventFeatureClass))
          return true;

        return routeLock.EventFeatureClass.IsEqual(eventFeatureClass, StringComparison.OrdinalIgnoreCase);
      }

      // Reached when the lock's kind differs from the one asked for.
      return false;
    }
  }
}
