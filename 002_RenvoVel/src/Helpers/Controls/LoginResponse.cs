namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// The answer a dialog hands back to its caller; serialized it reads { "Result": value }, the
    /// same key the employee login dialog uses for its result.
    /// </summary>
    class LoginResponse<T>
    {
        public LoginResponse(T result)
        {
            Result = result;
        }

        public T Result { get; }
    }
}
