// Stand-in for the SmartFoxServer 2X client's users, rooms and variables (Sfs2X.Entities).
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
	public interface UserVariable
	{
		string Name { get; }
		object Value { get; }
		int GetIntValue();
		double GetDoubleValue();
		bool GetBoolValue();
		string GetStringValue();
	}

	public interface RoomVariable : UserVariable { }

	public class SFSUserVariable : UserVariable
	{
		public SFSUserVariable(string name, object value) { Name = name; Value = value; }
		public string Name { get; private set; }
		public object Value { get; private set; }
		public int GetIntValue() { return System.Convert.ToInt32(Value); }
		public double GetDoubleValue() { return System.Convert.ToDouble(Value); }
		public bool GetBoolValue() { return System.Convert.ToBoolean(Value); }
		public string GetStringValue() { return System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
	}

	public class SFSRoomVariable : SFSUserVariable, RoomVariable
	{
		public SFSRoomVariable(string name, object value) : base(name, value) { }
	}
}

namespace Sfs2X.Entities
{
	public class User
	{
		internal readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();
		public User(int id, string name) { Id = id; Name = name; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public bool ContainsVariable(string name) { return variables.ContainsKey(name); }
		public UserVariable GetVariable(string name) { UserVariable v; return variables.TryGetValue(name, out v) ? v : null; }
		public List<UserVariable> GetVariables() { return variables.Values.ToList(); }
	}

	public class Room
	{
		internal readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();
		internal readonly List<User> users = new List<User>();
		public Room(int id, string name, bool isGame) { Id = id; Name = name; IsGame = isGame; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public bool IsGame { get; private set; }
		public List<User> UserList { get { return users.ToList(); } }
		public bool ContainsVariable(string name) { return variables.ContainsKey(name); }
		public RoomVariable GetVariable(string name) { RoomVariable v; return variables.TryGetValue(name, out v) ? v : null; }
		public List<RoomVariable> GetVariables() { return variables.Values.ToList(); }
	}

	public class SFSUserManager
	{
		internal readonly Dictionary<int, User> users = new Dictionary<int, User>();
		public User GetUserById(int id) { User u; return users.TryGetValue(id, out u) ? u : null; }
	}
}

namespace Sfs2X.Entities.Invitation
{
	internal static class Namespace { }
}
namespace Sfs2X.Util
{
	internal static class Namespace { }
}
