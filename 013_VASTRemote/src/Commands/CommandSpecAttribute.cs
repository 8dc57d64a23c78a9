using System;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Stores request, response, and event behavior metadata for a command type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class CommandSpecAttribute : Attribute
    {
        /// <summary>
        /// Gets the command identifier.
        /// </summary>
        public int Id { get; private set; }
        /// <summary>
        /// Gets or sets the command exchange behavior.
        /// </summary>
        public Behavior Behavior { get; set; }
        /// <summary>
        /// Gets or sets the name of the event scope used to group associated commands.
        /// </summary>
        public string Scope { get; set; }
        /// <summary>
        /// Initializes metadata for a request/response command with the specified identifier.
        /// </summary>
        /// <param name="id">The command identifier.</param>
        public CommandSpecAttribute(int id) : this(id, Behavior.RequestResponse, "") { }

        /// <summary>
        /// Initializes command metadata with both identity and behavior classification.
        /// </summary>
        /// <param name="id">The command identifier.</param>
        /// <param name="behavior">The command exchange behavior.</param>
        /// <param name="scope">The event scope used to group associated commands.</param>
        public CommandSpecAttribute(int id, Behavior behavior, string scope)
        {
            Id = id;
            this.Behavior = behavior;
            this.Scope = scope;
        }

        /// <summary>
        /// Returns metadata for the concrete type of the provided command.
        /// </summary>
        /// <param name="command">The command whose type metadata should be read; <c>null</c> is allowed.</param>
        /// <returns>The applicable command spec, or <c>null</c> if the command type is missing or has no metadata.</returns>
        public static CommandSpecAttribute Of(Command command)
        {
            if (command == null)
            {
                return null;
            }
            else
            {
                return Of(command.GetType());
            }
        }

        /// <summary>
        /// Returns metadata declared on the specified command type.
        /// </summary>
        /// <param name="commandType">The command type whose metadata should be returned; <c>null</c> is allowed.</param>
        /// <returns>The applicable command spec, or <c>null</c> if the type is missing or has no metadata.</returns>
        public static CommandSpecAttribute Of(Type commandType)
        {
            // Inherited attributes are included, so a subclass without its own spec reports its
            // base type's spec.
            var attributes = commandType?.GetCustomAttributes(typeof(CommandSpecAttribute), true);
            // Only the first attribute found is used; a type that declares none yields null rather
            // than throwing.
            if (attributes != null && attributes.Length > 0 && attributes[0] is CommandSpecAttribute specAttribute)
            {
                return specAttribute;
            }
            return null;
        }
    }
}
