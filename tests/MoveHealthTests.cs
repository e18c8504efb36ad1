// J7 Movement and J8 Health on the floor Scene01: MainMove, MainJoystick, CameraMove, PlayerHealth.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Movement and health tests on Scene01. Each test starts the scene through Floor and advances
/// simulated time with EngineHost, so each expected value follows from the speed or regeneration
/// rate multiplied by the seconds run.
/// </summary>
public class MoveHealthTests
{
    // Scene01 with the floor's intro talk skipped (it is shown 0.2 s after the start).
    static void Floor()
    {
        // Running 0.3 s takes the scene past the moment the intro panel appears at 0.2 s, so the
        // panel can be checked as open before it is hidden.
        Game.Start("Scene01");
        EngineHost.RunSeconds(0.3f);
        Assert.True(Game.Find("CSVPanel").activeSelf);
        Game.Find("CSVPanel").SetActive(false);
        // The second-based expectations in every test rely on time running at normal speed once
        // the panel is closed.
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// Both axes are set on every call, so an axis left out of a call cannot carry an earlier value
    /// forward.
    /// </summary>
    static void Axes(float h, float v, float seconds)
    {
        EngineHost.SetAxis("Horizontal", h);
        EngineHost.SetAxis("Vertical", v);
        EngineHost.RunSeconds(seconds);
    }

    [Fact]
    public void J7_Movement()
    {
        Floor();
        Transform player = Game.Find("Player").transform, cam = Game.Find("Main Camera").transform;
        Animator ani = player.GetComponent<Animator>();
        SpriteRenderer sprite = player.GetComponent<SpriteRenderer>();
        // The player's speed comes from skill item 8. Every distance and velocity check below
        // depends on that value.
        Assert.Equal(SkillManager.Instance.GetCurrentValue(8), player.GetComponent<MainMove>().speed);

        Axes(1, 0, 1f);                                   // item 8: 5 a second
        // Starting from x 0 and moving at 5 units a second for 1 s gives x 5.
        Assert.Equal(5f, player.position.x, 2);
        Assert.True(ani.GetBool("walk"));
        Assert.False(sprite.flipX);
        // The smoothed camera has moved off the start but still trails the player.
        Assert.InRange(cam.position.x, 1f, 4.99f);        // follows, smoothed

        Axes(-1, 0, 0.2f);
        Assert.True(sprite.flipX);
        Axes(0, 1, 0.2f);
        Assert.True(ani.GetBool("flip"));
        Axes(0, -1, 1f);
        Assert.False(ani.GetBool("flip"));
        // 0.2 s up at 5 a second gives +1 and 1 s down gives -5, for a net y of -4.
        Assert.Equal(-4f, player.position.y, 2);          // 0.2 s up, 1 s down
        Axes(0, 0, 2f);
        Assert.False(ani.GetBool("walk"));
        Assert.Equal(Vector2.zero, player.GetComponent<Rigidbody2D>().velocity);
        // After 2 s without input, the camera has caught up with the player to one decimal place.
        Assert.Equal(player.position.x, cam.position.x, 1);
        Assert.Equal(player.position.y, cam.position.y, 1);

        SkillManager.Instance.Upgrade(8);                  // an upgrade of 8 speeds the player up
        Axes(1, 0, 0.1f);
        // Velocity is checked here, not position: 5 × 1.1 = 5.5 after one upgrade.
        Assert.Equal(5.5f, player.GetComponent<Rigidbody2D>().velocity.x, 3);

        // the touch joystick: shown at the touch, direction clamped to maxRadius, hidden and zero at the end
        Axes(0, 0, 0.1f);
        MainJoystick stick = Game.Get<MainJoystick>("Joystick");
        GameObject back = Game.Find("JoystickBackground");
        EngineHost.Touch(0, new Vector2(200, 300), TouchPhase.Began);
        EngineHost.RunFrame();
        Assert.True(back.activeSelf);
        // The joystick background is placed at the screen point where the touch began.
        Assert.Equal(new Vector3(200, 300, 0), back.transform.position);
        EngineHost.Touch(0, new Vector2(400, 300), TouchPhase.Moved);
        EngineHost.RunFrame();
        Assert.Equal(new Vector2(1, 0), stick.Direction);
        // The drag is 200 px, which is longer than the 80 px maxRadius, so the handle stops at 80
        // and the direction is a unit vector.
        Assert.Equal(new Vector2(80, 0), Game.Get<RectTransform>("JoystickHandle").anchoredPosition);
        float x = player.position.x;
        EngineHost.RunSeconds(1f);
        // The stick moves the player at the same upgraded 5.5 units a second as the keyboard.
        Assert.Equal(x + 5.5f, player.position.x, 2);
        EngineHost.Touch(0, new Vector2(400, 300), TouchPhase.Ended);
        EngineHost.RunFrame();
        Assert.False(back.activeSelf);
        Assert.Equal(Vector2.zero, stick.Direction);
    }

    [Fact]
    public void Joystick_ButtonTouch_DeadZone_OtherFinger_AndKeyboardPlusStickIsOneSpeed()
    {
        Floor();
        MainJoystick stick = Game.Get<MainJoystick>("Joystick");
        GameObject back = Game.Find("JoystickBackground");
        Rigidbody2D rb = Game.Get<Rigidbody2D>("Player");

        // a touch beginning on the pause button does not start the joystick, nor does its moving
        EngineHost.Touch(0, new Vector2(900, 500), TouchPhase.Began);
        EngineHost.RunFrame();
        EngineHost.Touch(0, new Vector2(1100, 500), TouchPhase.Moved);
        EngineHost.RunFrame();
        Assert.False(back.activeSelf);
        Assert.Equal(Vector2.zero, stick.Direction);
        EngineHost.Touch(0, new Vector2(900, 500), TouchPhase.Ended);
        EngineHost.RunFrame();

        EngineHost.Touch(0, new Vector2(200, 300), TouchPhase.Began);
        EngineHost.RunFrame();
        // Only the distance from the touch start counts toward the dead zone.
        EngineHost.Touch(0, new Vector2(203, 300), TouchPhase.Moved);   // 3/80 < 0.05: none
        EngineHost.RunFrame();
        Assert.Equal(Vector2.zero, stick.Direction);
        // The offset (40, 30) has length 50, which is below 80, so the direction is (40/80, 30/80)
        // = (0.5, 0.375).
        EngineHost.Touch(0, new Vector2(240, 330), TouchPhase.Stationary); // inside maxRadius: not clamped
        EngineHost.RunFrame();
        Assert.Equal(0.5f, stick.Direction.x, 3);
        Assert.Equal(0.375f, stick.Direction.y, 3);
        EngineHost.Touch(1, new Vector2(500, 500), TouchPhase.Ended);     // another finger's end is not ours
        EngineHost.RunFrame();
        // Finger 1 ending leaves finger 0's joystick visible and its direction unchanged.
        Assert.True(back.activeSelf);
        Assert.Equal(0.5f, stick.Direction.x, 3);

        // The stick direction becomes (1, 0) and the keyboard also pushes right. The combined
        // input is still capped at the speed of 5, because item 8 is not upgraded in this test.
        EngineHost.Touch(0, new Vector2(400, 300), TouchPhase.Moved);
        EngineHost.SetAxis("Horizontal", 1);
        EngineHost.RunSeconds(0.1f);
        Assert.Equal(5f, rb.velocity.magnitude, 3);                        // keyboard + stick: still speed

    }

    [Fact]
    public void J8_Health()
    {
        Floor();
        PlayerHealth health = Game.Get<PlayerHealth>("Player");
        Image fill = Game.Get<Image>("HealthFill");
        health.TakeDamage(30);
        health.TakeDamage(30);
        // Two hits of 30 from full health leave 40.
        Assert.Equal(40f, health.currentHealth);
        // A fill of 0.4 for 40 health puts the maximum at 100.
        Assert.Equal(0.4f, fill.fillAmount, 4);

        EngineHost.RunSeconds(1f);                       // item 7: 3 a second
        // One second of regeneration at 3 a second gives 43, shown as a fill of 0.43.
        Assert.Equal(40f + SkillManager.Instance.GetCurrentValue(7), health.currentHealth, 3);
        Assert.Equal(0.43f, fill.fillAmount, 3);

        Time.timeScale = 0f;                            // time stopped: none
        EngineHost.RunSeconds(2f);
        // With timeScale at 0, two seconds pass with no regeneration, so health stays at 43.
        Assert.Equal(43f, health.currentHealth, 3);
        Time.timeScale = 1f;

        health.Heal(55f);                                // 98, then +3 capped at max
        EngineHost.RunSeconds(1f);
        Assert.Equal(100f, health.currentHealth);
        Assert.Equal(1f, fill.fillAmount);

        health.TakeDamage(60);
        health.TakeDamage(60);
        // Taking 120 damage from 100 stops at 0 instead of going negative.
        Assert.Equal(0f, health.currentHealth);
        Assert.Equal(0f, fill.fillAmount);
        // Reaching zero health switches to the THEEND scene within one frame and leaves saving
        // allowed.
        EngineHost.RunFrame();
        Assert.Equal("THEEND", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(AutoSaveManager.CanSave);
    }

    [Fact]
    public void Regen_StepsWholeSeconds_FollowsUpgradeOf7Only_AndStopsAtZero()
    {
        Floor();
        PlayerHealth health = Game.Get<PlayerHealth>("Player");
        health.TakeDamage(50);
        // The loop runs up to 60 frames until the first regeneration tick lands, so the checks
        // that follow line up with a tick boundary.
        for (int i = 0; i < 60 && health.currentHealth == 50f; i++) EngineHost.RunFrame();
        Assert.Equal(53f, health.currentHealth);
        // The 0.9 s run stays inside the same whole second, so no tick happens yet.
        EngineHost.RunSeconds(0.9f);
        Assert.Equal(53f, health.currentHealth);            // per whole second, not per frame
        SkillManager.Instance.Upgrade(8);
        SkillManager.Instance.Upgrade(7);                   // 3 * 1.1
        // 0.9 s plus 0.2 s crosses the next second. The upgrade of 8 leaves regeneration
        // unchanged, while the upgrade of 7 makes the tick 3.3: 53 + 3.3 = 56.3.
        EngineHost.RunSeconds(0.2f);
        Assert.Equal(56.3f, health.currentHealth, 3);

        Time.timeScale = 0f;                                // at 0 no regeneration, no heal, no further loss
        // With time stopped, the hit of 80 still takes 56.3 down to 0. After that, neither the
        // heal of 20 nor the hit of 5 moves health off 0.
        health.TakeDamage(80);
        health.Heal(20);
        health.TakeDamage(5);
        Assert.Equal(0f, health.currentHealth);
        Assert.Equal(0f, Game.Get<Image>("HealthFill").fillAmount);
    }
}
