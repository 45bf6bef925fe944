using privoLio.AIIntegration.Shared.Job;

namespace privoLio.AIIntegration.Service.Services
{
    /// <summary>
    /// Job changes are applied through a callback so that the alteration and the database save
    /// happen together.
    /// </summary>
    public interface ISingletonJobHelperService
    {
        /// <summary>
        /// Update the job through the <see cref="Action"/> action.
        /// Saves the job alteration to the database.
        /// </summary>
        Task UpdateJobAsync(JobBase jobItem, Action action);

        /// <summary>
        /// Returns all the jobs saved in the database.
        /// </summary>
        Task<List<JobBase>> GetAllJobsAsync();

        /// <summary>
        /// Deletes the job from the working job list and the database.
        /// </summary>
        Task DeleteJobAsync(JobBase job);
    }
}
