/*
 * Declares member operations: list all, add, update, and delete by integer id.
 */
using GymManagement.Core.Models;

namespace GymManagement.Core.Interfaces;

public interface IMemberService
{
    IEnumerable<Member> GetAll();

    void Add(Member member);

    void Update(Member member);

    void Delete(int memberId);
}
