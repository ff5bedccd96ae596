/*
 * Declares read-only plan access: list all, or fetch one by id, possibly null.
 */
using GymManagement.Core.Models;

namespace GymManagement.Core.Interfaces;

public interface IPlanService
{
    IEnumerable<Plan> GetAll();

    Plan? GetById(int id);
}
