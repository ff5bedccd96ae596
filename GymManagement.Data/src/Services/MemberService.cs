/*
 * Maps between Core Member models and Data Member entities to list, add, update and delete gym
 * members. Each instance creates its own GymDbContext and keeps it for its lifetime, so the
 * entities that Update and Delete find come from that context's tracker and are saved through it.
 * A missing member makes Update and Delete return quietly.
 */
using GymManagement.Core.Interfaces;
using GymManagement.Core.Models;
using GymManagement.Data.Context;
using Microsoft.EntityFrameworkCore;

namespace GymManagement.Data.Services;

public class MemberService : IMemberService
{
    private readonly GymDbContext _context = new GymDbContext();

    /// <summary>
    /// Projecting inside the query returns new Core objects rather than tracked entities. The
    /// attached Plan carries only Id, Name, DurationInDays, Price and IsActive; its preset fields
    /// keep their defaults.
    /// </summary>
    public IEnumerable<Member> GetAll()
        => _context.Members
            .Include(m => m.Plan)
            .Select(m => new Member
            {
                Id = m.Id,
                Name = m.Name,
                Phone = m.Phone,
                EmergencyContact = m.EmergencyContact,
                BirthDate = m.BirthDate,
                Gender = m.Gender,
                PlanId = m.PlanId,
                StartDate = m.StartDate,
                ExpiryDate = m.ExpiryDate,
                Plan = new Plan
                {
                    Id = m.Plan!.Id,
                    Name = m.Plan.Name,
                    DurationInDays = m.Plan.DurationInDays,
                    Price = m.Plan.Price,
                    IsActive = m.Plan.IsActive
                }
            })
            .ToList();

    public void Add(Member member)
    {
        var entity = new Entities.Member
        {
            Name = member.Name,
            Phone = member.Phone,
            EmergencyContact = member.EmergencyContact,
            BirthDate = member.BirthDate,
            Gender = member.Gender,
            PlanId = member.PlanId,
            StartDate = member.StartDate,
            ExpiryDate = member.ExpiryDate
        };

        _context.Members.Add(entity);
        _context.SaveChanges();

        // SaveChanges fills in the generated key, and copying it back gives the caller the new
        // member's Id.
        member.Id = entity.Id;
    }

    public void Update(Member member)
    {
        // Find looks in the context's tracked entities before it queries the database.
        var entity = _context.Members.Find(member.Id);
        if (entity == null) return;

        entity.Name = member.Name;
        entity.Phone = member.Phone;
        entity.EmergencyContact = member.EmergencyContact;
        entity.BirthDate = member.BirthDate;
        entity.Gender = member.Gender;
        entity.PlanId = member.PlanId;
        entity.StartDate = member.StartDate;
        entity.ExpiryDate = member.ExpiryDate;

        _context.SaveChanges();
    }

    public void Delete(int memberId)
    {
        var entity = _context.Members.Find(memberId);
        if (entity == null) return;

        _context.Members.Remove(entity);
        _context.SaveChanges();
    }
}
